/*
 * Window subclass that registers itself as the static Instance during initialization.
 */
using UnityEngine;
using UnityEngine.UI;

public class AuthorsWindow : Window
{
    public static AuthorsWindow Instance { get; private set; }
    
    protected override void OnInit()
    {
        Instance = this;
    }
}
