/// <summary>
/// A callback type that receives a single URL string.
/// </summary>
public delegate void TinyUrlHandler(string pUrl);
