using UnityEngine;

/// <summary>
/// The colour that stands for each level type, e.g. behind the level list.
/// </summary>
public class ColorManager : ManagerBase<ColorManager>
{
    [SerializeField]
    private Color sandColor = new Color(0.93f, 0.78f, 0.53f);
    [SerializeField]
    private Color iceColor = new Color(0.65f, 0.84f, 0.95f);
    [SerializeField]
    private Color natureColor = new Color(0.55f, 0.78f, 0.42f);

    protected override void OnInit()
    {
    }

    public Color GetColorByLevelType(Database.LevelType levelType)
    {
        if (levelType == Database.LevelType.Sand)
        {
            return sandColor;
        }
        else if (levelType == Database.LevelType.Ice)
        {
            return iceColor;
        }
        else
        {
            return natureColor;
        }
    }
}
