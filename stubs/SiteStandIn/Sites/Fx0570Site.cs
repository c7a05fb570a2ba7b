// Stand-in for www.0570fx.com, the site of Fx0570Post: the member system of CsCzMemberSite, whose
// login asks a captcha.
namespace SiteStandIn
{
    public class Fx0570Site : CsCzMemberSite
    {
        public override string[] Hosts
        {
            get { return new[] { "www.0570fx.com" }; }
        }

        protected override bool AsksCaptcha
        {
            get { return true; }
        }
    }
}
