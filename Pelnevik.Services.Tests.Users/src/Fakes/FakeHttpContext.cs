using System.IO;
using System.Web;

namespace Pelnevik.Domain.Fakes
{
    /// <summary>
    /// HttpContextBase for tests: a request to the given host and a response that keeps its cookies
    /// </summary>
    public class FakeHttpContext : HttpContextWrapper
    {
        public FakeHttpContext(string host)
            : base(new HttpContext(new HttpRequest("", "http://" + host + "/", ""), new HttpResponse(new StringWriter())))
        {
        }
    }
}
