/// <summary>
/// Names two loop modes: loop with value 0 and pingPong with value 1.
/// </summary>
public enum LoopType
{
    loop = 0,
    pingPong = 1,
}
