/*
 * Contract for sinks that take response objects and can start listening.
 */
using System.Threading.Tasks;

namespace PlcServer.Controllers;
public interface IResponseWriter
{
    Task WriteAsync(ResponseObject r);
    Task Listen();
}
