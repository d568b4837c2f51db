/// <summary>
/// A callback type that receives a first name and a last name, both strings.
/// </summary>
public delegate void GetMeHandler(string pFirstName, string pLastName);
