// Stand-in for www.qzfclm.com, the site of QzfclmPost: the member system of CsCzMemberSite, whose
// login asks no captcha.
namespace SiteStandIn
{
    public class QzfclmSite : CsCzMemberSite
    {
        public override string[] Hosts
        {
            get { return new[] { "www.qzfclm.com" }; }
        }

        protected override bool AsksCaptcha
        {
            get { return false; }
        }
    }
}
