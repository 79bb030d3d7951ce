/*
 * Holds one constant: the text that describes the HTTP server service.
 */
namespace LeafResources
{
    public class Resources
    {
        public const string SERVICE_DESCRIPTION = "DorsaLor HTTP Server: serves the pages that drive the DalvaViaRemote client";
    }
}
