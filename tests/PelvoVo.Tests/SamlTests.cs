/*
 * Holds xUnit tests that run the program through Caller against the gateway script. SamlTests
 * shares one HTTP gateway across its tests through a class fixture, and SamlCertificateTests
 * shares one HTTPS gateway the same way. Each run passes a saml object kind, the gateway's start
 * URL and receiver 9. The test then compares the exit status with 0 or with Caller.Status of a
 * Program code, and compares the answer with text built from values the gateway logged. Two
 * theories call SamlHelper directly on HTML snippets, without starting a process.
 */
using System;
using System.IO;
using Xunit;

namespace PelvoVo.Tests
{
    public class SamlTests : IClassFixture<HttpGateway>
    {
        readonly Gateway gateway;

        public SamlTests(HttpGateway gateway)
        {
            this.gateway = gateway;
        }

        [Fact]
        public void SslVpnAnswersTheSamlFormThatTheGatewayIssued()
        {
            using (var run = new Caller("--object=saml:sslvpn", "--url=" + gateway.StartUrl, "--receiver=9"))
            {
                Assert.Equal(0, run.Wait());
                // The expected answer is form-encoded: each issued value is URL-encoded, and the
                // two are joined as SAMLResponse=…&RelayState=….
                Assert.Equal("SAMLResponse=" + System.Net.WebUtility.UrlEncode(gateway.Issued("SAMLResponse"))
                    + "&RelayState=" + System.Net.WebUtility.UrlEncode(gateway.Issued("RelayState")), run.Answer());
            }
        }

        [Fact]
        public void IpsecVpnAnswersTheUserAndTheTokenThatTheGatewayIssued()
        {
            using (var run = new Caller("--object=saml:ipsecvpn:alice", "--url=" + gateway.StartUrl, "--receiver=9"))
            {
                Assert.Equal(0, run.Wait());
                // The gateway must have logged the start request carrying the user named in the
                // object argument.
                Assert.Contains(gateway.Log, l => l.StartsWith("POST /remote/saml/start user=alice"));
                Assert.Equal("{\"username\": \"alice\", \"tokenid\" : \"" + gateway.Issued("tokenid") + "\"}", run.Answer());
            }
        }

        [Fact]
        public void ZtnaAnswersTheEndpointCookie()
        {
            using (var run = new Caller("--object=saml:ztna", "--url=" + gateway.StartUrl, "--receiver=9"))
            {
                Assert.Equal(0, run.Wait());
                Assert.Equal("FTNT-EP=" + gateway.Issued("FTNT-EP"), run.Answer());
            }
        }

        [Fact]
        public void WebBrowserProviderSendsTheStartRequestThenTimesOutWithNoEngine()
        {
            using (var run = new Caller("--object=saml:ipsecvpn:alice", "--provider-name=WebBrowser", "--url=" + gateway.StartUrl, "--receiver=9", "--timeout=3"))
            {
                // The start request still reaches the gateway, but the run is expected to end with
                // the timeout status under its 3 s timeout.
                Assert.Equal(Caller.Status(Program.FCT_AUTH_TIMEOUT), run.Wait());
                Assert.Contains(gateway.Log, l => l.StartsWith("POST /remote/saml/start user=alice"));
            }
        }

        [Fact]
        public void ABrowserThatCannotStartEndsTheRunAtOnceWithTheCookiesDeleted()
        {
            // Putting a plain file where the ztna profile folder would go means the browser cannot
            // use that path. Any folder already there is removed first so the file can be written.
            var profile = Path.Combine(Caller.Folder, "SamlAuth", "ztna");
            if (Directory.Exists(profile))
                Directory.Delete(profile, true);
            Directory.CreateDirectory(Path.GetDirectoryName(profile));
            File.WriteAllText(profile, "a file where the browser's profile folder belongs");
            try
            {
                using (var run = new Caller("--object=saml:ztna", "--url=" + gateway.StartUrl, "--receiver=9", "--delete-cookies", "--timeout=4"))
                {
                    Assert.Equal(Caller.Status(Program.FCT_AUTH_UNKNOWN), run.Wait());
                    Assert.Equal(string.Empty, run.Answer());
                }
            }
            finally
            {
                // Removing the file lets later ztna runs create their profile folder.
                File.Delete(profile);
            }
        }

        /// <summary>
        /// In the first row, "a+b&amp;amp;c" is read as a+b&amp;c and encoded as a%2Bb%26c. The
        /// second row has no RelayState input, so the result is empty.
        /// </summary>
        [Theory]
        [InlineData("<input name=\"SAMLResponse\" value=\"a+b&amp;c\"><input name=\"RelayState\" value=\"r/s\">", "SAMLResponse=a%2Bb%26c&RelayState=r%2Fs")]
        [InlineData("<input name=\"SAMLResponse\" value=\"abc\">", "")]
        public void SamlResponseAndRelayStateNeedBothFields(string html, string expected)
        {
            Assert.Equal(expected, SamlHelper.GetSamlResponseAndRelayState(html));
        }

        /// <summary>
        /// The second row's token input is named "other" rather than "tokenid", so no JSON is
        /// produced.
        /// </summary>
        [Theory]
        [InlineData("<input name=\"username\" value=\"bob\">\n<input type=\"hidden\" name=\"tokenid\" value=\"t1\">", "{\"username\": \"bob\", \"tokenid\" : \"t1\"}")]
        [InlineData("<input name=\"username\" value=\"bob\">\n<input name=\"other\" value=\"t1\">", "")]
        public void UsernameAndTokenIdNeedBothInputs(string html, string expected)
        {
            Assert.Equal(expected, SamlHelper.GetUsernameAndTokenId(html));
        }
    }

    public class SamlCertificateTests : IClassFixture<HttpsGateway>
    {
        readonly Gateway gateway;

        public SamlCertificateTests(HttpsGateway gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>
        /// Runs a ztna sign-in with the given certificate rule and timeout. The optional user
        /// action runs against the live Caller before the wait. The method returns the exit status
        /// and hands back the answer.
        /// </summary>
        int SignIn(string rule, int timeout, out string answer, Action<Caller> user = null)
        {
            using (var run = new Caller("--object=saml:ztna", "--url=" + gateway.StartUrl, "--receiver=9", "--ignore-certificate=" + rule, "--timeout=" + timeout))
            {
                user?.Invoke(run);
                int status = run.Wait();
                answer = run.Answer();
                return status;
            }
        }

        [Fact]
        public void DenyShowsAMessageAndEndsInCertDenied()
        {
            Assert.Equal(Caller.Status(Program.FCT_AUTH_INVALID_CERT_DENIED), SignIn("0", 30, out var answer, run =>
            {
                // With rule 0, the test waits for the "Certificate Error" window and presses
                // Return in it through xdotool.
                run.WaitForWindow("Certificate Error");
                Caller.Shell("xdotool key Return");
            }));
            Assert.Equal(string.Empty, answer);
        }

        [Fact]
        public void WebBrowserProviderDeniesAnUntrustedCertificateBeforeAnyPage()
        {
            // No user action is given here, yet the run is still expected to end with the denied
            // status and no answer.
            using (var run = new Caller("--object=saml:sslvpn", "--provider-name=WebBrowser", "--url=" + gateway.StartUrl, "--receiver=9", "--ignore-certificate=0"))
            {
                Assert.Equal(Caller.Status(Program.FCT_AUTH_INVALID_CERT_DENIED), run.Wait());
                Assert.Equal(string.Empty, run.Answer());
            }
        }

        [Fact]
        public void WarnTrustsTheCertificateOnceTheUserWentOnPastTheBrowsersWarning()
        {
            // Deleting the certificate cache file means the first run starts with nothing
            // remembered. With rule 1 and no user action, that run times out after 4 s with an
            // empty answer.
            File.Delete(Path.Combine(Caller.Folder, "SamlAuth", "PelvoVoCertCache.bin"));
            Assert.Equal(Caller.Status(Program.FCT_AUTH_TIMEOUT), SignIn("1", 4, out var unanswered));
            Assert.Equal(string.Empty, unanswered);
            Assert.Equal(0, SignIn("1", 30, out var first, run =>
            {
                run.WaitForWindow("Privacy error");
                // Reads the "Privacy error" window's geometry into shell variables, then clicks at
                // its horizontal centre, 10 pixels above its bottom edge.
                Caller.Shell("eval $(xdotool search --onlyvisible --name 'Privacy error' getwindowgeometry --shell) && xdotool mousemove $((X+WIDTH/2)) $((Y+HEIGHT-10)) click 1");
            }));
            Assert.Equal("FTNT-EP=" + gateway.Issued("FTNT-EP"), first);
            // This third run has no user step, yet it is expected to succeed with a fresh endpoint
            // cookie.
            Assert.Equal(0, SignIn("1", 30, out var second));
            Assert.Equal("FTNT-EP=" + gateway.Issued("FTNT-EP"), second);
        }

        [Fact]
        public void AllowSignsInAtOnce()
        {
            // With rule 2, the sign-in succeeds without any window or user step.
            Assert.Equal(0, SignIn("2", 30, out var answer));
            Assert.Equal("FTNT-EP=" + gateway.Issued("FTNT-EP"), answer);
        }
    }
}
