/// <summary>
/// Parts of the ball that BallSpawner initialises once the ball is placed, in place of Start.
/// </summary>
public interface IInitializable
{
    void Init();
}
