/// <summary>
/// 抽象的游戏按键，由 <see cref="InputHelperBase"/> 映射到具体设备。
/// </summary>
public enum GameKey
{
    Pause,
    TurnLeft,
    TurnRight,
    Fire,
    MoveX,
    MoveY,
    LookX,
    LookY,
    MouseX,
    MouseY,
}
