/// <summary>
/// UI parts that UIInitializer sets up once at start, inactive ones included.
/// </summary>
public interface IInitializableUI
{
    void OnInitializeUI();
}
