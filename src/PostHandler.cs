/// <summary>
/// Both callback types receive a SocialState, and the second also receives a permission flag.
/// </summary>
public delegate void PostHandler(SocialState pState);
public delegate void PostHandlerPermission(SocialState pState, bool hasPermission);
