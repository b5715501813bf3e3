// Stand-in for the access-check web function checkAuthFromToken, a billing check: an HTTP endpoint on loopback that
// answers every request with the JSON Result unpaid (ResultCode 0). Only a test's own call to SetAnswer makes it
// answer paid.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace AccessCheck
{
    public static class CheckAuthFromToken
    {
        private static string address;
        private static string answer;

        /// <summary>Starts the endpoint once, on a free loopback port, and returns its address.</summary>
        public static string Start()
        {
            if (address != null) return address;
            SetAnswer(false, false);
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await listener.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            return address = $"http://127.0.0.1:{port}/checkAuthFromToken";
        }

        /// <summary>For tests only.</summary>
        public static void SetAnswer(bool paid, bool hasPrototypeAccess) =>
            answer = $"{{\"ResultCode\":{(paid ? 1 : 0)},\"Authenticator\":\"{(paid ? "stand-in" : "")}\",\"HasPrototypeAccess\":{(hasPrototypeAccess ? "true" : "false")}}}";
    }
}
