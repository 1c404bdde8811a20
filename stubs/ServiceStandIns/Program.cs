// Host of the stand-ins for outside services that can't be had here: the payment gateways (PaymentGateway.cs)
// at /refund and the tax service (TaxService.cs) at /tax/cancel, on http://127.0.0.1:<port>/.
// Usage: ServiceStandIns <port> <file that records tax cancellations>

using System.Net;
using System.Text;
using System.Web;

int port = int.Parse(args[0]);
var taxService = new TaxService(args[1]);
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Payment gateway and tax service stand-ins on http://127.0.0.1:{port}/");
while (true)
{
    HttpListenerContext context = await listener.GetContextAsync();
    string body;
    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
        body = await reader.ReadToEndAsync();
    var form = HttpUtility.ParseQueryString(body);
    string answer = context.Request.Url.AbsolutePath switch
    {
        "/refund" => PaymentGateway.Refund(form["gateway"], form["transactionId"], form["amount"]),
        "/tax/cancel" => taxService.Cancel(form["document"], form["total"]),
        _ => null
    };
    context.Response.StatusCode = answer == null ? 404 : 200;
    byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "Not found");
    context.Response.ContentType = "text/plain; charset=utf-8";
    await context.Response.OutputStream.WriteAsync(bytes);
    context.Response.Close();
}
