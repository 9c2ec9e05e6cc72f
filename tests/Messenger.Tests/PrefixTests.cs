/*
 * Tests how the Prefix singleton resolves a company domain through the gateway. Each test starts a
 * fake HTTP server, calls InitPrefix, then asks for a domain with a callback that Wait.For turns
 * into a NetResult. The fake gateway decrypts the domain it receives and replies with domain info
 * XML whose prefix the test picks. The tests then check the links and paths that Prefix derives
 * from that reply. The last test makes the server throw so that the error path is exercised.
 */
using Messenger.Commons;
using Messenger.Models;
using Messenger.Networks;
using Xunit;

namespace Messenger.Tests
{
    public class PrefixTests
    {
        /// <summary>The gateway answers with the domain that the request carries, encrypted with its key.</summary>
        private static FakeServer Gateway(string prefix)
        {
            return new FakeServer(request =>
            {
                Assert.Equal("messenger.example", request.Url.Host);
                Assert.Equal("/wpf/gateway/getinfo_new", request.Url.AbsolutePath);
                Assert.Equal("v2", request.Form["key_type"]);
                // The domain arrives encrypted under the request's own key field, so decrypting it
                // with that key and echoing it back checks the round trip.
                string domain = new Cryptor().Decrypt256(request.Form["domain"], request.Form["key"]);
                return "<domaininfo><domain>" + domain + "</domain><prefix>" + prefix + "</prefix><urls>"
                    + "<url><viewcode>make_key</viewcode><path>/wpf/main/make_key</path><type>M</type></url>"
                    + "<url><viewcode>memberview</viewcode><path>/member/view</path><type>G</type></url>"
                    + "</urls></domaininfo>";
            });
        }

        [Fact]
        public void Domain_xml_becomes_links_and_type_links()
        {
            using (Gateway("office"))
            {
                // Prefix is one shared instance, so each test calls InitPrefix before it asks for
                // a domain.
                Prefix.Instance().InitPrefix();
                NetResult result = Wait.For(handler => Prefix.Instance().GetData("company.example", handler));

                Assert.Equal(Protocol.PREFIX, result.Command);
                Assert.Equal(NetStatus.NO_ERROR, result.Status);
                Assert.Equal("company.example", Prefix.Instance().GetData("domain"));
                Assert.Equal("http://office.company.example", Prefix.Instance().GetData("link"));
                Assert.Equal("/wpf/main/make_key", Prefix.Instance().GetData("make_key"));
                // type M goes to the base link, any other type to the domain's own link
                Assert.Equal("http://messenger.example", Prefix.Instance().GetTypeLink("make_key"));
                Assert.Equal("http://office.company.example", Prefix.Instance().GetTypeLink("memberview"));
                Assert.Null(Prefix.Instance().GetTypeLink("nothing"));
                Assert.False(Prefix.Instance().IsGroup);
            }
        }

        [Fact]
        public void Group_domain_links_to_the_base_host()
        {
            // An empty prefix is the case the next test expects to be treated as a group domain.
            using (Gateway(""))
            {
                Prefix.Instance().InitPrefix();
                NetResult result = Wait.For(handler => Prefix.Instance().GetData("groupware.example", handler));

                Assert.Equal(NetStatus.NO_ERROR, result.Status);
                Assert.True(Prefix.Instance().IsGroup);
                Assert.Equal("http://messenger.example", Prefix.Instance().GetData("link"));
            }
        }

        [Fact]
        public void Gateway_error_gives_an_error_result()
        {
            using (new FakeServer(request => { throw new System.InvalidOperationException("down"); }))
            {
                Prefix.Instance().InitPrefix();
                NetResult result = Wait.For(handler => Prefix.Instance().GetData("company.example", handler));

                Assert.Equal(NetStatus.ERROR, result.Status);
                // After a failed lookup no link is held, so GetData("link") returns null.
                Assert.Null(Prefix.Instance().GetData("link"));
            }
        }
    }
}
