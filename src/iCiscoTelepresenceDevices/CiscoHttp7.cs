namespace iCiscoTelepresenceDevices
{
    using CiscoTelepresencePlugin;

    /// <summary>
    /// Reuses the 9.1 HTTP device with its final flag set to false; the port defaults to HTTP's 80.
    /// </summary>
    class CiscoHttp7 : CiscoHttp9_1
    {
        public CiscoHttp7(string hostname, string username, string password, int port = 80)
            : base( hostname, username, password, port, false)
        {
        }
    }
}
