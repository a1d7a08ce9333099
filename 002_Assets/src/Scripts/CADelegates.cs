/// <summary>
/// Callback shapes for web results, parameterless actions and string transforms.
/// </summary>
public delegate void CAWebResultCallBack(CAWebResult wrlt);
public delegate void EmptyFunction();
public delegate string StringFunction(string s);
