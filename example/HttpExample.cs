/*
 * Sends a GET and then a POST through one rcsHTTP object, printing the status, headers and body
 * that each request leaves on it. It then lists the certificates whose subject contains a given
 * text. The header is added before the GET, and ResetHeader is called before the form variables
 * are added for the POST.
 */
using System;
using PelveRa.HTTP;

namespace Example
{
    /// <summary>PelveRa.HTTP: a GET with a caller header, a POST of form variables, the user's certificates.</summary>
    public static class HttpExample
    {
        public static void Run(string url)
        {
            var http = new rcsHTTP();
            http.AddHeader("X-Register", "1");
            // Blocks until the request finishes. Print must follow the Wait, because it reads the
            // results of the last request.
            http.Get(url).Wait();
            Print("GET", http);

            http.ResetHeader();
            http.AddFormVariable("sku", "PHONE-1");
            http.AddFormVariable("quantity", "2");
            // The body argument is empty; the two form variables added above are the data posted.
            http.Post(url, "").Wait();
            Print("POST", http);

            // The filter must be set before BuildCertListString, which fills CertListString.
            http.Certificate.SubjectContains = "=branch.";
            try
            {
                http.Certificate.BuildCertListString();
                Console.WriteLine("Certificates (serial|subject|effective|expiration):");
                Console.WriteLine(http.Certificate.CertListString);
            }
            catch (System.Security.Cryptography.CryptographicException e)
            {
                Console.WriteLine($"Certificates: {e.Message} (stubs/setup.sh makes the store with a branch certificate)");
            }
        }

        private static void Print(string what, rcsHTTP http)
        {
            Console.WriteLine($"{what} status: {http.LastStatusCode}");
            Console.WriteLine($"{what} headers:{Environment.NewLine}{http.LastResponseHeaders}");
            Console.WriteLine($"{what} body: {http.LastResponse}");
        }
    }
}
