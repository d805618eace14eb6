/*
 * Lists every font used by the TextMesh and UI Text objects found in the scene, and opens a
 * per-font screen showing which characters that font holds at each size. While it is shown, the
 * per-font screen listens to Font.textureRebuilt so it knows to regroup the characters when that
 * font's texture changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Rebar.Util;
using Rebar.Util.DesignConsole;

namespace Rebar.Util.DesignConsole {
	public class DesignConsoleFontsScreen : DesignConsoleScreen {
		public DesignConsoleFontsScreen () {
			var textMeshes = GameObject.FindObjectsOfType<TextMesh>();
			// A set, so a font shared by many text objects gets only one button.
			var fonts = new HashSet<Font>();
			foreach (var textMesh in textMeshes) {
				fonts.Add( textMesh.font );
			}
			var textsUI = GameObject.FindObjectsOfType<UnityEngine.UI.Text>();
			foreach (var uiText in textsUI) {
				fonts.Add( uiText.font );
			}
			foreach (var font in fonts) {
				AddButton( "Font: "+font.name, GotoFontScreen, font );
			}
		}
		public void GotoFontScreen (DesignConsoleButtonControl.ButtonClickParameters args) {
			args.Displayer.PushScreen( new DesignConsoleFontScreen( (Font)args.Context ) );
		}
		class DesignConsoleFontScreen : DesignConsoleScreen {
			public DesignConsoleFontScreen (Font font) {
				myFont = font;
				Font.textureRebuilt += FontRebuilt;
				needRebuild = true;
			}
			private void FontRebuilt (Font font) {
				if (font == myFont) {
					needRebuild = true;
				}
			}
			
			public override void OnPop ()
			{
				Font.textureRebuilt -= FontRebuilt;
			}
			public override void OnDisappear ()
			{
				Font.textureRebuilt -= FontRebuilt;
			}
			public override void OnHide ()
			{
				Font.textureRebuilt -= FontRebuilt;
			}
			public override void OnAppear ()
			{
				// Removing before adding keeps the handler from being attached twice when more
				// than one of these lifecycle calls arrives; removing a handler that is not
				// attached does nothing.
				Font.textureRebuilt -= FontRebuilt;
				Font.textureRebuilt += FontRebuilt;
			}
			public override void OnShow ()
			{
				Font.textureRebuilt -= FontRebuilt;
				Font.textureRebuilt += FontRebuilt;
			}
			public override void OnPush ()
			{
				Font.textureRebuilt -= FontRebuilt;
				Font.textureRebuilt += FontRebuilt;
			}
			
			Font myFont;
			bool needRebuild;
			
			Dictionary<int, string> sizeToStringMap;
			int[] sortedKeys;
			
			public override void OnGUI (DesignConsoleDisplayer displayer)
			{
				if (needRebuild) {
					CharacterInfo[] characters = myFont.characterInfo;
					sizeToStringMap = new Dictionary<int, string>();
					// Groups glyphs by size, with string.Empty as the fallback for a size not seen
					// yet; for 'a' and 'b' at size 12 and 'c' at size 16, the map becomes
					// {12:"ab", 16:"c"} and sortedKeys becomes [12, 16].
					foreach (var character in characters) {
						char curChar = (char)character.index;
						string previous = sizeToStringMap.Get(character.size, string.Empty);
						sizeToStringMap[character.size] = previous + curChar;
					}
					sortedKeys = new int[sizeToStringMap.Count];
					sizeToStringMap.Keys.CopyTo(sortedKeys, 0);
					Array.Sort(sortedKeys);
				}
				foreach (var key in sortedKeys) {
					DesignConsoleTextControl.DisplayOnce("<b>size "+key+":</b> "+sizeToStringMap[key]);
				}
			}
		}
	}
}
