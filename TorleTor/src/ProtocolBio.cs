namespace TorleTor
{
    /// <summary>
    /// The fingerprint module's framing for ProtocolType.Bio: the Suprema packet layout.
    /// </summary>
    public class ProtocolBio : ProtocolSuprema
    {
    }
}
