/// <summary>
/// A predicate delegate that takes a Unity Component of type T and returns a bool.
/// </summary>
public delegate bool GetComponentDele<T>(T comp) where T : UnityEngine.Component;
