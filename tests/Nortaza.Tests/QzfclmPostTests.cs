/*
 * Only inherits the shared CsCzMemberPostTests suite for QzfclmPost and QzfclmSite.
 */
using HouseClient;
using SiteStandIn;

namespace Nortaza.Tests
{
    public class QzfclmPostTests : CsCzMemberPostTests<QzfclmPost, QzfclmSite>
    {
    }
}
