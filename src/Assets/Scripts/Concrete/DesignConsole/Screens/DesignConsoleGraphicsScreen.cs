/*
 * Builds a graphics settings screen whose controls write straight into Unity's QualitySettings.
 * Picking a quality level applies it, then pops and pushes a fresh copy of this screen, because
 * every control's starting value is read when the constructor runs. The detailed controls appear
 * only when the active level is named "Custom". The frame-rate toggle creates or destroys a
 * standalone overlay object that persists across scene loads, and it finds that object again by
 * type on each toggle.
 */
namespace Rebar.Util.DesignConsole {
	using UnityEngine;
	using UnityEngine.UI;
	
	public class DesignConsoleGraphicsScreen : DesignConsoleScreen {
		public DesignConsoleGraphicsScreen(DesignConsoleDisplayer displayer) : base("Graphics Settings") {
			// The toggle starts on when a FrameRateDisplayer already exists anywhere in the loaded
			// scenes.
			this.AddToggle("Show Frame Rate", this.FindFrameRateDisplayer() != null, this.SetFrameRateDisplayerVisible);
			// Rebuilding the screen makes the Custom-only controls appear or disappear to match
			// the new level, and refreshes their starting values.
			this.AddSelectionGrid("Quality Level", QualitySettings.GetQualityLevel(), QualitySettings.names, delegate(int value) {
				QualitySettings.SetQualityLevel(value, true);
				displayer.PopScreen();
				displayer.PushScreen(new DesignConsoleGraphicsScreen(displayer));
			}, 3);
			
			// The check is by level name, so a level named anything else hides every control
			// below.
			if (QualitySettings.names[QualitySettings.GetQualityLevel()] == "Custom") {
				this.AddText("<b><size=40>Rendering</size></b>");
				this.AddIntSlider("Pixel Light Count", 0, 4, QualitySettings.pixelLightCount, delegate (float value) {
					QualitySettings.pixelLightCount = (int)value;
				});
				// The index is used directly as the texture limit: 0 is full resolution and 3
				// drops three mip levels.
				this.AddSelectionGrid("Texture Quality", QualitySettings.masterTextureLimit, new string[] { "Full Res", "Half Res", "Quarter Res", "Eighth Res" }, delegate(int value) {
					QualitySettings.masterTextureLimit = value;
				}, 2);
				this.AddEnumSelectionGrid<AnisotropicFiltering>("Anistropic Textures", QualitySettings.anisotropicFiltering, delegate(AnisotropicFiltering value) {
					QualitySettings.anisotropicFiltering = value;
				});
				this.AddSelectionGrid("Anti Aliasing", this.GetAntiAliasing(), new string[] { "Off", "2X", "4X", "8X" }, this.SetAntiAliasing);
				this.AddToggle("Realtime Reflection Probes", QualitySettings.realtimeReflectionProbes, delegate (bool value) {
					QualitySettings.realtimeReflectionProbes = value;
				});
				this.AddToggle("Billboards Face Camera", QualitySettings.billboardsFaceCameraPosition, delegate (bool value) {
					QualitySettings.billboardsFaceCameraPosition = value;
				});
				
				this.AddText("<b><size=40>Shadows</size></b>");
				this.AddEnumSelectionGrid<ShadowProjection>("Shadow Projection", QualitySettings.shadowProjection, delegate(ShadowProjection value) {
					QualitySettings.shadowProjection = value;
				});
				this.AddSlider("Shadow Distance", 15, 150, QualitySettings.shadowDistance, delegate(float value) {
					QualitySettings.shadowDistance = value;
				});
				// The grid index is the cascade count halved: 4 cascades shows "four" (index 2),
				// and picking "two" (index 1) stores 2.
				this.AddSelectionGrid("Shadow Cascades", QualitySettings.shadowCascades/2, new string[] { "none", "two", "four" }, delegate(int value) {
					QualitySettings.shadowCascades = value*2;
				});
				// This slider reads its value through a getter delegate, so it shows the live
				// setting each time it is drawn.
				DesignConsoleSliderControl cascade2Split = new DesignConsoleSliderControl("Cascade 2 Split", 0, 1, delegate() {
					return QualitySettings.shadowCascade2Split;
				}, delegate(float value) {
					QualitySettings.shadowCascade2Split = value;
				});
				// Shown only while exactly two cascades are active.
				this.AddGroup(() => QualitySettings.shadowCascades == 2, cascade2Split);
				DesignConsoleSliderControl cascade4_1 = new DesignConsoleSliderControl("Cascade 4 Split 1", 0, 1, delegate () {
					return QualitySettings.shadowCascade4Split.x;
				}, delegate (float value) {
					// The property yields a Vector3 copy, so one component is changed by building
					// a whole new vector from the other two current values.
					QualitySettings.shadowCascade4Split = new Vector3(value, QualitySettings.shadowCascade4Split.y, QualitySettings.shadowCascade4Split.z);
				});
				DesignConsoleSliderControl cascade4_2 = new DesignConsoleSliderControl("Cascade 4 Split 2", 0, 1, delegate () {
					return QualitySettings.shadowCascade4Split.y;
				}, delegate (float value) {
					QualitySettings.shadowCascade4Split = new Vector3(QualitySettings.shadowCascade4Split.x, value, QualitySettings.shadowCascade4Split.z);
				});
				DesignConsoleSliderControl cascade4_3 = new DesignConsoleSliderControl("Cascade 4 Split 3", 0, 1, delegate () {
					return QualitySettings.shadowCascade4Split.z;
				}, delegate (float value) {
					QualitySettings.shadowCascade4Split = new Vector3(QualitySettings.shadowCascade4Split.x, QualitySettings.shadowCascade4Split.y, value);
				});
				// These three sliders show only while four cascades are active.
				this.AddGroup(() => QualitySettings.shadowCascades == 4, cascade4_1, cascade4_2, cascade4_3);
				
				this.AddText("<b><size=40>Other</size></b>");
				this.AddEnumSelectionGrid("Blend Weights", QualitySettings.blendWeights, delegate (BlendWeights value) {
					QualitySettings.blendWeights = value;
				});
				// The slider gives a float, which is truncated to the whole vsync count.
				this.AddIntSlider("V Sync Count", 0, 2, QualitySettings.vSyncCount, delegate(float value) {
					QualitySettings.vSyncCount = (int)value;
				});
				this.AddSlider("LOD Bias", 0.3f, 2, QualitySettings.lodBias, delegate(float value) {
					QualitySettings.lodBias = value;
				});
				this.AddIntSlider("Max LOD Level", 0, 10, QualitySettings.maximumLODLevel, delegate(float value) {
					QualitySettings.maximumLODLevel = (int)value;
				});
				this.AddIntSlider("Particle Raycast Budget", 4, 4096, QualitySettings.particleRaycastBudget, delegate(float value) {
					QualitySettings.particleRaycastBudget = (int)value;
				});
			}
		}
		
		/// <summary>
		/// Maps MSAA sample counts 2, 4 and 8 to grid indices 1 to 3. Any other count, including 0,
		/// shows as index 0 ("Off").
		/// </summary>
		private int GetAntiAliasing() {
			switch (QualitySettings.antiAliasing) {
				case 2:
					return 1;
				case 4:
					return 2;
				case 8:
					return 3;
				default:
					return 0;
			}
		}
		
		/// <summary>
		/// Inverse of GetAntiAliasing. An index outside 0 to 3 leaves the setting unchanged.
		/// </summary>
		private void SetAntiAliasing(int value) {
			switch (value) {
				case 0:
					QualitySettings.antiAliasing = 0;
					break;
				case 1:
					QualitySettings.antiAliasing = 2;
					break;
				case 2:
					QualitySettings.antiAliasing = 4;
					break;
				case 3:
					QualitySettings.antiAliasing = 8;
					break;
			}
		}
		
		#region Frame Rate Displayer
		
		/// <summary>
		/// Returns the GameObject of the FrameRateDisplayer that FindObjectOfType returns, or null
		/// when none exists.
		/// </summary>
		private GameObject FindFrameRateDisplayer() {
			var displayer = UnityEngine.Object.FindObjectOfType<FrameRateDisplayer>();
			if (displayer != null) {
				return displayer.gameObject;
			}
			return null;
		}
		
		/// <summary>
		/// Does nothing when the display already matches the request, so toggling on twice never
		/// makes a second display.
		/// </summary>
		private void SetFrameRateDisplayerVisible(bool visible) {
			var fpsDisplayer = this.FindFrameRateDisplayer();
			if (visible && fpsDisplayer == null) {
				this.CreateFrameRateDisplayer();
			}
			else if (!visible && fpsDisplayer != null) {
				UnityEngine.Object.Destroy(fpsDisplayer);
			}
		}
		
		/// <summary>
		/// Builds a screen-space overlay canvas holding the FrameRateDisplayer and a child Text
		/// that it updates.
		/// </summary>
		private void CreateFrameRateDisplayer() {
			var displayerLevel = new GameObject("Frame Rate Display");
			var canvas = displayerLevel.AddComponent<Canvas>();
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;
			var displayer = displayerLevel.AddComponent<FrameRateDisplayer>();
			
			var textBox = new GameObject("Text Field");
			
			var text = textBox.AddComponent<Text>();
			text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
			displayer.textBox = text;
			
			// On a 1920x1080 screen the font is 1080/20 = 54 and the shadow offset is 54/12 = 4. A
			// font below 12 still gets a 1-pixel shadow.
			int minScreenDimension = Mathf.Min(Screen.width, Screen.height);
			int fontSize = minScreenDimension/20;
			text.fontSize = fontSize;
			
			var shadow = textBox.AddComponent<Shadow>();
			shadow.effectColor = new Color(0,0,0);
			int shadowSize = Mathf.Max(1, fontSize/12);
			shadow.effectDistance = new Vector2(shadowSize, -shadowSize);
			
			var textTransform = textBox.GetComponent<RectTransform>();
			textTransform.SetParent(displayerLevel.transform, false);
			// Anchors stretch across the top edge and the pivot is top-left, so the text hangs
			// from the canvas's top-left corner.
			textTransform.anchorMin = new Vector2(0, 1);
			textTransform.anchorMax = new Vector2(1, 1);
			textTransform.pivot = new Vector2(0, 1);
			textTransform.anchoredPosition = new Vector2(0, 0);
			
			var canvasRectTransform = displayerLevel.GetComponent<RectTransform>();
			// The text spans the canvas width and a tenth of its height.
			textTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, canvasRectTransform.rect.width);
			textTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, canvasRectTransform.rect.height*.10f);
			
			// Keeps the overlay alive across scene loads, so later toggles can still find it and
			// destroy it.
			UnityEngine.Object.DontDestroyOnLoad(displayerLevel);
		}
		#endregion
	}
}
