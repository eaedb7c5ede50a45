// Stand-in for the game's own classes that the plug-in reads or patches, in the global namespace.
// Each patched method is NoInlining, so that no caller bypasses the patch. There is no shield, camera
// or HUD to draw: the HUD prints its messages, and the host sets what the player looks at and which
// buttons are held.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ShieldGenerator : MonoBehaviour
{
    public float m_minShieldRadius = 10f;
    public float m_maxShieldRadius = 30f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => gameObject.name;

    // Resizes the dome from the radii; there is no dome here.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateShield() { }

    private void Update() => UpdateShield();
}

public class ShieldDomeImageEffect : MonoBehaviour
{
    public float m_drawDistance = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class ZDO
{
    private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

    public float GetFloat(string name, float defaultValue = 0f) => _floats.TryGetValue(name, out float value) ? value : defaultValue;

    public void Set(string name, float value) => _floats[name] = value;
}

public class ZNetView : MonoBehaviour
{
    private ZDO _zdo;
    private bool _owner;

    private void Awake() => _zdo = new ZDO();

    public bool IsValid() => _zdo != null;
    public ZDO GetZDO() => _zdo;

    /// <summary>Drops the object's ZDO, as when it leaves the network; the view is no longer valid.</summary>
    public void ResetZDO() => _zdo = null;

    public void ClaimOwnership() => _owner = true;
    public bool IsOwner() => _owner;
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1 }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    /// <summary>What the player looks at; the host sets it.</summary>
    public GameObject m_hovering;
    public readonly List<string> m_messages = new List<string>();

    public GameObject GetHoverObject() => m_hovering;

    public void Message(MessageHud.MessageType type, string msg)
    {
        m_messages.Add(msg);
        Console.WriteLine($"HUD ({type}): {msg}");
    }

    // None of the game's menus exist here, so the game's own check always lets input through.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }
}

public class GameCamera : MonoBehaviour
{
    // The game's own mouse capture: the cursor is locked and hidden.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        ZCursor.LockState = CursorLockMode.Locked;
        ZCursor.Visible = false;
    }

    private void Update() => UpdateMouseCapture();
}

public static class ZCursor
{
    public static CursorLockMode LockState;
    public static bool Visible;

    public static void Show() => Visible = true;
}

public static class ZInput
{
    /// <summary>The buttons that the host holds.</summary>
    public static readonly HashSet<string> Held = new HashSet<string>();

    public static bool GetButton(string name) => Held.Contains(name);
}

public class Localization
{
    public static readonly Localization instance = new Localization();

    public string Localize(string text) => text.Replace("$KEY_Use", "E");
}
