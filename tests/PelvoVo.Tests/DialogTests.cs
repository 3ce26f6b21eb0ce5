/*
 * Tests PelvoVo.exe end to end: each run is started through Caller, its dialog is driven with
 * xdotool, and the test checks the exit status (masked to a byte) and the decrypted text left in
 * the result file. The runs cover basic sign-in with a certificate that is added to the current
 * user's store for the test, token sign-in, argument sets the program is expected to reject, the
 * countdown and cancel paths, and a receiver descriptor that is not open. The last test calls
 * Program's result writer and string encryption directly in the test process.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace PelvoVo.Tests
{
    public class DialogTests
    {
        [Fact]
        public void BasicSignInAnswersUserPasswordAndTheRequiredCertificate()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Creates a self-signed RSA certificate valid for two days and converts it to DER so
            // X509Certificate2 can load it from c.cer.
            Caller.Shell("cd '" + dir + "' && openssl req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=alice-test"
                + " && openssl x509 -in c.pem -outform DER -out c.cer");
            var cert = new X509Certificate2(Path.Combine(dir, "c.cer"));
            // The certificate goes into CurrentUser\My so the program can find it by thumbprint;
            // the finally block removes it even when an assertion fails.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            try
            {
                using (var run = new Caller("--object=basic", "--require-username=alice", "--require-certificate=" + cert.Thumbprint, "--receiver=9"))
                {
                    run.WaitForWindow();
                    // The password holds a space to show that it reaches the answer unchanged.
                    Caller.Shell("xdotool type 'pa ss' && xdotool key Return");
                    Assert.Equal(0, run.Wait());
                    // The expected answer is the user name, the password and a JSON object with
                    // the thumbprint, joined by \n.
                    Assert.Equal("alice\npa ss\n{\"source\":1,\"thumbprint\":\"" + cert.Thumbprint + "\"}", run.Answer());
                }
            }
            finally
            {
                store.Remove(cert);
                store.Close();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TokenSignInAnswersTheToken()
        {
            using (var run = new Caller("--object=2fa", "--receiver=9"))
            {
                run.WaitForWindow();
                Caller.Shell("xdotool type 884422 && xdotool key Return");
                Assert.Equal(0, run.Wait());
                Assert.Equal("884422", run.Answer());
            }
        }

        /// <summary>
        /// No input is typed, so the program must exit on its own within Wait's 60 seconds with the
        /// invalid-parameter status for each row: an unknown object, a 2fa run with no receiver,
        /// and a timeout that is not a number, among others.
        /// </summary>
        [Theory]
        [InlineData("--object=other", "--receiver=9")]
        [InlineData("--object=basic", "--receiver=9")]
        [InlineData("--object=saml:sslvpn", "--receiver=9")]
        [InlineData("--object=2fa", "--timeout=3")]
        [InlineData("--object=2fa", "--receiver=9", "--timeout=soon")]
        public void BadArgumentsEndInInvalidParameter(params string[] args)
        {
            using (var run = new Caller(args))
            {
                Assert.Equal(Caller.Status(Program.FCT_AUTH_INVALIDPARAMETER), run.Wait());
            }
        }

        [Theory]
        [InlineData("", 3)]
        [InlineData("alt+c", 6)]
        public void CountdownAndCancelEndTheDialog(string keys, int offset)
        {
            using (var run = new Caller("--object=2fa", "--receiver=9", "--timeout=2"))
            {
                if (keys.Length > 0)
                {
                    run.WaitForWindow();
                    Caller.Shell("xdotool key " + keys);
                }
                Assert.Equal(Caller.Status(Program.FCT_AUTH_UNKNOWN + offset), run.Wait());
                Assert.Equal(string.Empty, run.Answer());
            }
        }

        [Fact]
        public void AReceiverThatIsNotOpenEndsInChannelNotReady()
        {
            // Descriptor 7 is not the one Caller opens, so writing the typed token has no open
            // receiver.
            using (var run = new Caller("--object=2fa", "--receiver=7", "--timeout=30"))
            {
                run.WaitForWindow();
                Caller.Shell("xdotool type 1 && xdotool key Return");
                Assert.Equal(Caller.Status(Program.FCT_AUTH_CHANNEL_NOTREADY), run.Wait());
            }
        }

        [Fact]
        public void ResultChannelRejectsABadReceiverAndAForeignKey()
        {
            // Program.Receiver is static state of the test process itself, which this class can
            // change safely only because tests run one at a time.
            Program.Receiver = "not-a-handle";
            Assert.Equal(Program.FCT_AUTH_UNKNOWN, Program.WriteResult("x"));

            var encrypted = Program.EncryptString("secret", System.Text.Encoding.UTF8.GetBytes("9"));
            Assert.Equal("secret", Program.DecryptString(encrypted, System.Text.Encoding.UTF8.GetBytes("9")));
            string decrypted = null;
            // A different key may either throw CryptographicException, which leaves decrypted
            // null, or produce other text; either way the test passes as long as the plaintext
            // does not come back.
            try
            {
                decrypted = Program.DecryptString(encrypted, System.Text.Encoding.UTF8.GetBytes("10"));
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual("secret", decrypted);
        }
    }
}
