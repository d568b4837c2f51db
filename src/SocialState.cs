/// <summary>
/// There are five values, from None (0) to Showing (4), and All comes after Facebook and Twitter.
/// </summary>
public enum SocialState
{
    None,
    Facebook,
    Twitter,
    All,
    Showing
}
