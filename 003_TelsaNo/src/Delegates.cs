/*
 * Declares Task-returning callback types; the message callback receives a topic and a parsed
 * object.
 */
using TelsaNo.Topics;
using System.Threading.Tasks;

namespace TelsaNo
{
    public delegate Task DisconnectedHandler();
    public delegate Task ConnectedDelegate();
    public delegate Task ParsedMessageHandler(string topic, object msg);
}
