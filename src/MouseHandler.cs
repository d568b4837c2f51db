/// <summary>
/// Two callback types: one takes no arguments and the other takes an int id.
/// </summary>
public delegate void MouseHandler();
public delegate void MouseIdHandler(int pId);
