/// <summary>
/// Two player slots; playerOne is value zero and so the default.
/// </summary>
public enum PlayerNumber
{ playerOne, playerTwo}
