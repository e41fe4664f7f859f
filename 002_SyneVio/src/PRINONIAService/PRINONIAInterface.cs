namespace PRINONIAService
{
    /// <summary>
    /// What the running PRINONIA client serves over IPC remoting.
    /// </summary>
    public interface PRINONIAInterface
    {
        void StartCall(string endpointid, string destinationname, string destinationnumber);
    }
}
