/// <summary>
/// There are three connection states; Offline is 0, so a default-initialized value means Offline.
/// </summary>
public enum ConnectionStatus
{
    Offline,
    Carrier,
    LocalNetwork,
}
