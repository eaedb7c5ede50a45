/*
 * Lets a player set the low-fuel and full-fuel shield radius of each shield generator, storing
 * both values in that generator's networked ZDO. Plugin applies every Harmony patch in the
 * assembly at startup. Holding the use key on a generator for 0.6 seconds opens an overlay that
 * ShieldConfigMenu builds in code. The overlay edits two temporary radii and writes them to the
 * ZDO only on Save & Close. The ShieldPatches classes copy those ZDO values into the generator
 * before each UpdateShield, block camera mouse capture and player input while the overlay exists,
 * add a hint to the hover text and raise the dome draw distance. State is shared through static
 * fields: the menu's canvas, target and temporary radii, and the patches' hold timer and flag.
 */
using System;
using System.Globalization;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace ShieldGeneratorCustomizer
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Serves as both the plugin id and the Harmony id, so UnpatchAll(ModGUID) in OnDestroy
        /// removes only patches registered under this id.
        /// </summary>
        public const string ModGUID = "com.custom.shieldgeneratorcustomizer";
        public const string ModName = "Shield Generator Customizer";
        public const string ModVersion = "1.1.0";

        // Keys for ZDO saving
        public const string ZDO_KEY_MIN_RADIUS = "SG_Custom_MinRadius";
        /// <summary>
        /// Every read of these keys passes a default, so a generator that was never edited reports
        /// the defaults below rather than zero.
        /// </summary>
        public const string ZDO_KEY_MAX_RADIUS = "SG_Custom_MaxRadius";

        // Default game values
        public const float DEFAULT_MIN_RADIUS = 10f;
        /// <summary>
        /// Used when a generator's ZDO has no stored value, and as the reset target of each slider
        /// row.
        /// </summary>
        public const float DEFAULT_MAX_RADIUS = 30f;

        /// <summary>
        /// Kept so OnDestroy can remove the patches that Awake applied.
        /// </summary>
        private Harmony _harmony;

        private void Awake()
        {
            _harmony = new Harmony(ModGUID);
            // PatchAll scans this assembly for [HarmonyPatch] classes, which here are the nested
            // classes inside ShieldPatches.
            _harmony.PatchAll();

            Logger.LogInfo($"[{ModName}] Loaded successfully!");
        }

        private void Update()
        {
            // Close configuration menu immediately on ESC press
            if (ShieldConfigMenu.IsOpen && Input.GetKeyDown(KeyCode.Escape))
            {
                // CloseMenu does not call SaveAndApply, so edits made since opening are dropped
                // and the ZDO keeps its previous values.
                ShieldConfigMenu.CloseMenu();
            }
        }

        private void OnDestroy()
        {
            // The null-conditional skips unpatching when Awake never assigned the instance.
            _harmony?.UnpatchAll(ModGUID);
        }
    }

    /// <summary>
    /// Only one panel exists at a time, because all of its state lives in static fields that
    /// OpenMenu replaces and CloseMenu clears.
    /// </summary>
    public static class ShieldConfigMenu
    {
        /// <summary>
        /// A non-null value here is the only thing IsOpen checks, so input blocking, cursor release
        /// and hold detection all depend on this field.
        /// </summary>
        private static GameObject _settingsCanvas;
        private static ShieldGenerator _targetShield;
        
        /// <summary>
        /// Working copies edited by the slider rows; they reach the ZDO and the generator only in
        /// SaveAndApply.
        /// </summary>
        private static float _tempMinRadius;
        private static float _tempMaxRadius;

        public static bool IsOpen => _settingsCanvas != null;

        public static void OpenMenu(ShieldGenerator shield)
        {
            // Any existing panel is torn down before a new one is built. That also clears
            // _targetShield, which is reassigned on the next line.
            if (_settingsCanvas != null) CloseMenu();

            _targetShield = shield;
            if (_targetShield == null) return;

            ZNetView nview = _targetShield.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;

            // Load current radius from ZDO
            _tempMinRadius = nview.GetZDO().GetFloat(Plugin.ZDO_KEY_MIN_RADIUS, Plugin.DEFAULT_MIN_RADIUS);
            // If either key is absent, GetFloat returns the supplied default, e.g. 10 and 30 for a
            // new generator.
            _tempMaxRadius = nview.GetZDO().GetFloat(Plugin.ZDO_KEY_MAX_RADIUS, Plugin.DEFAULT_MAX_RADIUS);

            // Build the custom Canvas & Stylized UI elegant panel
            _settingsCanvas = new GameObject("ShieldConfigCanvas");
            _settingsCanvas.layer = 5; // UI Layer
            // The canvas survives scene loads, so it disappears only when CloseMenu destroys it.
            GameObject.DontDestroyOnLoad(_settingsCanvas);

            Canvas cnv = _settingsCanvas.AddComponent<Canvas>();
            cnv.renderMode = RenderMode.ScreenSpaceOverlay;
            // The very high sorting order draws this overlay above screen-space canvases that have
            // a lower order.
            cnv.sortingOrder = 10000;

            _settingsCanvas.AddComponent<CanvasScaler>();
            _settingsCanvas.AddComponent<GraphicRaycaster>();

            // Dark slate glowing background panel
            GameObject bg = MakeRect("Background", _settingsCanvas.transform, new Color(0.06f, 0.06f, 0.07f, 0.98f));
            // Both anchors at the screen centre with a zero position give a fixed 680 by 290 panel
            // centred on screen.
            SetRect(bg, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(680f, 290f), Vector2.zero);
            var bgOutline = bg.AddComponent<Outline>();
            bgOutline.effectColor = new Color(0.3f, 0.3f, 0.3f, 1f);
            bgOutline.effectDistance = new Vector2(2f, -2f);

            // Header title
            Text header = MakeText("Header", bg.transform, "SHIELD GENERATOR CONFIGURATION", 18, new Color(1f, 0.72f, 0.15f), FontStyle.Bold);
            // The header stretches across the full width and over the top 18% of the panel,
            // shifted 5 units down.
            SetRect(header.gameObject, new Vector2(0f, 0.82f), new Vector2(1f, 1f), Vector2.zero, new Vector2(0f, -5f));

            // Content Layout Group
            GameObject content = MakeRect("Content", bg.transform, Color.clear);
            // The content spans 4% to 96% of the width and 28% to 82% of the height, leaving the
            // bottom band free for the close button.
            SetRect(content, new Vector2(0.04f, 0.28f), new Vector2(0.96f, 0.82f), Vector2.zero, Vector2.zero);

            // The group stacks the two rows and sizes them from their LayoutElement heights.
            // Forcing width expansion makes each row fill the content width.
            var vlg = content.AddComponent<VerticalLayoutGroup>();
            vlg.childControlHeight = true;
            vlg.childControlWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.spacing = 10f;
            vlg.padding = new RectOffset(8, 8, 8, 8);

            // Create radius rows (min: 1 - 100, max: 5 - 200)
            CreateRadiusSliderRow(content.transform, "Min Radius (Low Fuel)", _tempMinRadius, Plugin.DEFAULT_MIN_RADIUS, 1f, 100f, (val) => {
                // This floor of 1 also applies to typed values, which can go past the slider
                // limits. For example, typing 500 stores 500 and typing 0 stores 1.
                _tempMinRadius = Mathf.Max(1f, val);
            });

            CreateRadiusSliderRow(content.transform, "Max Radius (Full Fuel)", _tempMaxRadius, Plugin.DEFAULT_MAX_RADIUS, 5f, 200f, (val) => {
                _tempMaxRadius = Mathf.Max(1f, val);
            });

            // Bottom close button
            GameObject closeBtn = MakeRect("CloseBtn", bg.transform, new Color(0.75f, 0.2f, 0.2f, 1f));
            SetRect(closeBtn, new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(240f, 38f), new Vector2(0f, 28f));
            MakeText("CloseTxt", closeBtn.transform, "SAVE & CLOSE", 15, Color.white, FontStyle.Bold);
            
            Button btn = closeBtn.AddComponent<Button>();
            // Saving must come first, because CloseMenu nulls _targetShield and SaveAndApply
            // returns early when it is null.
            btn.onClick.AddListener(() => {
                SaveAndApply();
                CloseMenu();
            });
        }

        /// <summary>
        /// Calling this with no panel open only clears the target. Nulling the field makes IsOpen
        /// false at once, even though Destroy takes effect later in the frame.
        /// </summary>
        public static void CloseMenu()
        {
            if (_settingsCanvas != null)
            {
                UnityEngine.Object.Destroy(_settingsCanvas);
                _settingsCanvas = null;
            }
            _targetShield = null;
        }

        private static void SaveAndApply()
        {
            if (_targetShield == null) return;

            ZNetView nview = _targetShield.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;

            // Only the minimum is adjusted. For example, min 50 and max 30 are both saved as 30.
            if (_tempMinRadius > _tempMaxRadius)
            {
                _tempMinRadius = _tempMaxRadius;
            }

            // Claim ownership and save to the ZDO
            nview.ClaimOwnership();
            nview.GetZDO().Set(Plugin.ZDO_KEY_MIN_RADIUS, _tempMinRadius);
            nview.GetZDO().Set(Plugin.ZDO_KEY_MAX_RADIUS, _tempMaxRadius);

            // Immediately update instance fields
            _targetShield.m_minShieldRadius = _tempMinRadius;
            _targetShield.m_maxShieldRadius = _tempMaxRadius;

            if (Player.m_localPlayer != null)
            {
                // The "0" format rounds to whole metres, so 12.6 is shown as 13.
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, $"[Shield] Radius saved: {_tempMinRadius:0}m - {_tempMaxRadius:0}m");
            }
        }

        /// <summary>
        /// Builds one row with a label, a slider, a text field and a reset button. Three closures
        /// share currentValue and isUpdating to keep slider and text in step, and each accepted
        /// change is reported through onChanged.
        /// </summary>
        private static void CreateRadiusSliderRow(Transform parent, string labelText, float initialValue, float defaultValue, float minSliderLimit, float maxSliderLimit, Action<float> onChanged)
        {
            GameObject row = MakeRect("Row_" + labelText, parent, new Color(1f, 1f, 1f, 0.06f));
            var rowLayout = row.AddComponent<LayoutElement>();
            rowLayout.minHeight = 44f;
            rowLayout.preferredHeight = 44f;

            var hlg = row.AddComponent<HorizontalLayoutGroup>();
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = true;
            hlg.spacing = 10f;
            hlg.padding = new RectOffset(12, 12, 5, 5);

            Text lbl = MakeText("Label", row.transform, labelText, 14, Color.white, FontStyle.Normal);
            lbl.alignment = TextAnchor.MiddleLeft;
            var lblLayout = lbl.gameObject.AddComponent<LayoutElement>();
            lblLayout.minWidth = 190f;
            lblLayout.preferredWidth = 190f;

            float currentValue = initialValue;
            // Setting slider.value from code raises onValueChanged. This guard makes the slider
            // listener ignore changes made by the text and reset handlers.
            bool isUpdating = false;

            // The slider maximum is widened to fit a stored value above the limit, e.g. 250 on the
            // max row gives a 5 to 250 slider, so the value isn't clamped.
            float dynamicMaxSlider = Mathf.Max(maxSliderLimit, currentValue);
            Slider slider = CreateSlider(row.transform, minSliderLimit, dynamicMaxSlider, currentValue);

            GameObject inputBg = MakeRect("InputBg", row.transform, new Color(0.12f, 0.12f, 0.14f, 1f));
            var inputOutline = inputBg.AddComponent<Outline>();
            inputOutline.effectColor = new Color(0.25f, 0.25f, 0.25f, 0.8f);
            inputOutline.effectDistance = new Vector2(1f, -1f);
            var inputLayout = inputBg.AddComponent<LayoutElement>();
            inputLayout.minWidth = 65f;
            inputLayout.preferredWidth = 65f;
            inputLayout.flexibleWidth = 0f;

            // "0.#" with the invariant culture gives at most one decimal and a dot separator in
            // every locale, e.g. 12.0 shows as "12" and 12.34 as "12.3".
            string formattedVal = initialValue.ToString("0.#", CultureInfo.InvariantCulture);

            Text inputText = MakeText("Text", inputBg.transform, formattedVal, 14, Color.white, FontStyle.Normal);
            inputText.alignment = TextAnchor.MiddleCenter;

            var inputField = inputBg.AddComponent<InputField>();
            inputField.textComponent = inputText;
            inputField.text = formattedVal;

            // Slider changed listener
            slider.onValueChanged.AddListener((val) => {
                if (isUpdating) return;
                isUpdating = true;
                // Slider values are rounded to one decimal, e.g. 12.347 becomes 12.3, before the
                // text and onChanged see them.
                currentValue = (float)Math.Round(val, 1);
                inputField.text = currentValue.ToString("0.#", CultureInfo.InvariantCulture);
                onChanged?.Invoke(currentValue);
                isUpdating = false;
            });

            // Input field changed listener
            inputField.onEndEdit.AddListener((val) => {
                if (isUpdating) return;
                // NumberStyles.Any accepts forms such as "1e2" for 100 or "1,000" for 1000. A
                // negative entry parses and is then raised to 1.
                if (float.TryParse(val, NumberStyles.Any, CultureInfo.InvariantCulture, out float parsed))
                {
                    isUpdating = true;
                    currentValue = Mathf.Max(1f, (float)Math.Round(parsed, 1));
                    // Typing past the slider range raises the slider maximum, e.g. 350 on the max
                    // row. The maximum never shrinks again during this panel.
                    if (currentValue > slider.maxValue)
                    {
                        slider.maxValue = currentValue;
                    }
                    
                    // Because isUpdating is still true, the slider listener fired by this
                    // assignment returns at once.
                    slider.value = currentValue;
                    inputField.text = currentValue.ToString("0.#", CultureInfo.InvariantCulture);
                    onChanged?.Invoke(currentValue);
                    isUpdating = false;
                }
                else
                {
                    // Text that does not parse is replaced by the last accepted value, and
                    // onChanged is not called.
                    inputField.text = currentValue.ToString("0.#", CultureInfo.InvariantCulture);
                }
            });

            // Element-level RESET button (returns to game's default value)
            GameObject resetBtn = MakeRect("ResetBtn", row.transform, new Color(0.18f, 0.45f, 0.85f, 1f));
            var resetLayout = resetBtn.AddComponent<LayoutElement>();
            resetLayout.minWidth = 34f;
            resetLayout.preferredWidth = 34f;
            resetLayout.minHeight = 34f;
            resetLayout.preferredHeight = 34f;
            resetLayout.flexibleWidth = 0f;

            Text resetTxt = MakeText("ResetTxt", resetBtn.transform, "↺", 16, Color.white, FontStyle.Bold);
            resetTxt.alignment = TextAnchor.MiddleCenter;

            Button btn = resetBtn.AddComponent<Button>();
            btn.onClick.AddListener(() => {
                // The reset handler sets the guard without checking it. Both defaults, 10 and 30,
                // lie inside their rows' slider ranges, so the slider takes them without clamping.
                isUpdating = true;
                currentValue = defaultValue;
                slider.value = defaultValue;
                inputField.text = defaultValue.ToString("0.#", CultureInfo.InvariantCulture);
                onChanged?.Invoke(currentValue);
                isUpdating = false;
            });
        }

        /// <summary>
        /// Builds the usual slider hierarchy: a track, a fill area holding the fill, and a slide
        /// area holding the handle. The Slider component positions the fill and handle from its
        /// normalised value.
        /// </summary>
        private static Slider CreateSlider(Transform parent, float minVal, float maxVal, float curVal)
        {
            GameObject sliderObj = MakeRect("Slider", parent, Color.clear);
            var sliderLayout = sliderObj.AddComponent<LayoutElement>();
            sliderLayout.minWidth = 180f;
            sliderLayout.flexibleWidth = 1f;
            sliderLayout.preferredHeight = 30f;

            GameObject bg = MakeRect("Background", sliderObj.transform, new Color(0.15f, 0.15f, 0.18f, 1f));
            RectTransform bgRect = bg.GetComponent<RectTransform>();
            bgRect.anchorMin = new Vector2(0f, 0.35f);
            bgRect.anchorMax = new Vector2(1f, 0.65f);
            bgRect.offsetMin = Vector2.zero;
            bgRect.offsetMax = Vector2.zero;

            GameObject fillArea = MakeRect("Fill Area", sliderObj.transform, Color.clear);
            RectTransform fillAreaRect = fillArea.GetComponent<RectTransform>();
            fillAreaRect.anchorMin = new Vector2(0f, 0.35f);
            fillAreaRect.anchorMax = new Vector2(1f, 0.65f);
            fillAreaRect.offsetMin = new Vector2(5f, 0f);
            fillAreaRect.offsetMax = new Vector2(-5f, 0f);

            GameObject fill = MakeRect("Fill", fillArea.transform, new Color(0.9f, 0.65f, 0.15f, 1f));
            RectTransform fillRect = fill.GetComponent<RectTransform>();
            fillRect.anchorMin = new Vector2(0f, 0f);
            fillRect.anchorMax = new Vector2(0f, 1f);
            // The fill starts with zero width. The Slider sets its anchorMax.x from the normalised
            // value to draw the filled part.
            fillRect.sizeDelta = Vector2.zero;
            fillRect.offsetMin = Vector2.zero;
            fillRect.offsetMax = Vector2.zero;

            GameObject handleArea = MakeRect("Handle Slide Area", sliderObj.transform, Color.clear);
            RectTransform handleAreaRect = handleArea.GetComponent<RectTransform>();
            handleAreaRect.anchorMin = new Vector2(0f, 0f);
            handleAreaRect.anchorMax = new Vector2(1f, 1f);
            // The 8-unit inset on each side equals half the 16-unit handle width, so the handle
            // never overhangs the track ends.
            handleAreaRect.offsetMin = new Vector2(8f, 0f);
            handleAreaRect.offsetMax = new Vector2(-8f, 0f);

            GameObject handle = MakeRect("Handle", handleArea.transform, new Color(0.95f, 0.95f, 0.95f, 1f));
            RectTransform handleRect = handle.GetComponent<RectTransform>();
            handleRect.anchorMin = new Vector2(0f, 0f);
            handleRect.anchorMax = new Vector2(0f, 1f);
            handleRect.sizeDelta = new Vector2(16f, 0f);
            handleRect.offsetMin = new Vector2(-8f, 3f);
            handleRect.offsetMax = new Vector2(8f, -3f);

            var handleOutline = handle.AddComponent<Outline>();
            handleOutline.effectColor = new Color(0.1f, 0.1f, 0.1f, 0.8f);
            handleOutline.effectDistance = new Vector2(1f, -1f);

            Slider sld = sliderObj.AddComponent<Slider>();
            sld.fillRect = fillRect;
            sld.handleRect = handleRect;
            sld.targetGraphic = handle.GetComponent<Image>();
            sld.direction = Slider.Direction.LeftToRight;
            sld.minValue = minVal;
            sld.maxValue = maxVal;
            sld.wholeNumbers = false;
            // The value is set after minValue and maxValue so it is clamped to the intended range
            // rather than to the component's initial range.
            sld.value = curVal;

            return sld;
        }

        public static GameObject MakeRect(string name, Transform parent, Color color)
        {
            // Each element gets an Image, including invisible containers, which use Color.clear.
            GameObject go = new GameObject(name);
            go.layer = 5;
            // Passing false keeps local layout values instead of preserving a world position under
            // the new parent.
            go.transform.SetParent(parent, false);
            var img = go.AddComponent<Image>();
            img.color = color;
            return go;
        }

        /// <summary>
        /// The text stretches over its whole parent with centred alignment, and callers may change
        /// the alignment afterwards.
        /// </summary>
        public static Text MakeText(string name, Transform parent, string text, int size, Color color, FontStyle style = FontStyle.Normal)
        {
            GameObject go = new GameObject(name);
            go.layer = 5;
            go.transform.SetParent(parent, false);
            var txt = go.AddComponent<Text>();
            txt.text = text;
            txt.font = GetValheimFont();
            txt.fontSize = size;
            txt.color = color;
            txt.fontStyle = style;
            txt.alignment = TextAnchor.MiddleCenter;
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            return txt;
        }

        public static void SetRect(GameObject go, Vector2 min, Vector2 max, Vector2 size, Vector2 pos)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = min;
            rt.anchorMax = max;
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
        }

        /// <summary>
        /// Every call scans all loaded fonts and returns the first whose name contains "Averia". If
        /// none is found, it falls back to the built-in Arial.
        /// </summary>
        public static Font GetValheimFont()
        {
            foreach (var f in Resources.FindObjectsOfTypeAll<Font>())
            {
                if (f != null && f.name.Contains("Averia")) return f;
            }
            return Resources.GetBuiltinResource<Font>("Arial.ttf");
        }
    }

    /// <summary>
    /// The nested classes are Harmony patches applied by PatchAll. The hold timer and flag below
    /// are shared state for the hold-to-open check.
    /// </summary>
    public static class ShieldPatches
    {
        private static float _holdTimer = 0f;
        private const float HOLD_REQUIRED_TIME = 0.6f;
        /// <summary>
        /// Ensures one continuous hold opens the panel at most once; it is cleared only when the
        /// use key is released.
        /// </summary>
        private static bool _holdExecuted = false;

        // BLOCK CAMERA LOOK & MOUSE CAPTURE WHILE MENU IS OPEN
        [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
        public static class GameCamera_UpdateMouseCapture_Patch
        {
            public static bool Prefix()
            {
                if (ShieldConfigMenu.IsOpen)
                {
                    // The cursor is unlocked and shown on every call while the panel exists, so
                    // the pointer can reach the sliders and buttons.
                    ZCursor.LockState = CursorLockMode.None;
                    ZCursor.Show();
                    return false; // Skips the game's own mouse capture while the menu is open
                }
                return true;
            }
        }

        // BLOCK PLAYER ACTIONS (attacking, using) WHILE MENU IS OPEN
        [HarmonyPatch(typeof(Player), "TakeInput")]
        public static class Player_TakeInput_Patch
        {
            /// <summary>
            /// As a postfix, this overrides the return value only after the game's own TakeInput
            /// has run.
            /// </summary>
            public static void Postfix(ref bool __result)
            {
                if (ShieldConfigMenu.IsOpen)
                {
                    __result = false; // Player doesn't take any combat or movement actions
                }
            }
        }

        // APPLY SAVED ZDO RADIUS SETTINGS DURING RUNTIME UPDATE LOOP
        [HarmonyPatch(typeof(ShieldGenerator), "UpdateShield")]
        public static class ShieldGenerator_UpdateShield_Patch
        {
            /// <summary>
            /// Runs before every UpdateShield and overwrites both radius fields from the ZDO. A
            /// generator without stored keys therefore gets 10 and 30, whatever its own field
            /// values were.
            /// </summary>
            public static void Prefix(ShieldGenerator __instance)
            {
                if (__instance == null) return;

                ZNetView nview = __instance.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                __instance.m_minShieldRadius = nview.GetZDO().GetFloat(Plugin.ZDO_KEY_MIN_RADIUS, Plugin.DEFAULT_MIN_RADIUS);
                __instance.m_maxShieldRadius = nview.GetZDO().GetFloat(Plugin.ZDO_KEY_MAX_RADIUS, Plugin.DEFAULT_MAX_RADIUS);
            }
        }

        // DISPLAY CONFIGURATION HOVER TEXT OVERRIDE
        [HarmonyPatch(typeof(ShieldGenerator), "GetHoverText")]
        public static class ShieldGenerator_GetHoverText_Patch
        {
            public static void Postfix(ShieldGenerator __instance, ref string __result)
            {
                if (__instance == null) return;

                // The hint is appended on every call. Localize runs on the hint string so its
                // $KEY_Use token can be resolved by the localizer.
                __result += Localization.instance.Localize("\n[<color=yellow><b>Hold $KEY_Use</b></color>] Configure Radius");
            }
        }

        // HOLD-TO-OPEN INPUT CHECKING UPDATE LOOP
        [HarmonyPatch(typeof(Player), "Update")]
        public static class Player_HoldE_Patch
        {
            public static void Postfix(Player __instance)
            {
                // Hold detection runs only for the local player's own Update.
                if (__instance != Player.m_localPlayer) return;

                // Do not trigger if menu is already open
                if (ShieldConfigMenu.IsOpen)
                {
                    // Keeping _holdExecuted set here means that after the panel closes, the use key
                    // must be released and held again before the panel can reopen.
                    _holdTimer = 0f;
                    return;
                }

                // Either the keyboard or the gamepad use button counts as holding.
                bool isHoldingUse = ZInput.GetButton("Use") || ZInput.GetButton("JoyUse");

                if (!isHoldingUse)
                {
                    _holdTimer = 0f;
                    _holdExecuted = false;
                    return;
                }

                GameObject hoverObj = __instance.GetHoverObject();
                // These early returns come before the timer increment, so looking away pauses the
                // hold instead of resetting it. For example, after 0.4 seconds on a generator, 0.2
                // more are needed on return.
                if (hoverObj == null) return;

                ShieldGenerator gen = hoverObj.GetComponentInParent<ShieldGenerator>();
                if (gen == null) return;

                ZNetView nview = gen.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                // At 60 frames per second, about 36 frames of holding reach the 0.6 second
                // threshold.
                _holdTimer += Time.deltaTime;

                if (_holdTimer >= HOLD_REQUIRED_TIME && !_holdExecuted)
                {
                    _holdExecuted = true;
                    ShieldConfigMenu.OpenMenu(gen);
                }
            }
        }

        // RAISE DOME DRAW DISTANCE TO AT LEAST 500
        [HarmonyPatch(typeof(ShieldDomeImageEffect), "Awake")]
        public static class ShieldDomeImageEffect_Awake_Patch
        {
            public static void Postfix(ShieldDomeImageEffect __instance)
            {
                if (__instance == null) return;
                // Only raises the draw distance; an instance already at 500 or more keeps its own
                // value.
                if (__instance.m_drawDistance < 500f)
                {
                    __instance.m_drawDistance = 500f;
                }
            }
        }
    }
}
