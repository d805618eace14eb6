/*
 * Lists the Unity storage paths on one screen and lets the user browse the persistent data folder
 * as a stack of console screens. Each directory screen is built by CreateAllEntries. Its buttons
 * carry a full directory path string for BrowseData or a FileInfo for ShowFile in the click
 * context, so each handler casts Context back to the type its button was created with. A file
 * screen leads to a text view or a delete confirmation, and a confirmed delete unwinds three
 * screens and rebuilds the listing of the file's folder.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Rebar.Util.DesignConsole;
using Rebar.Util;

public class DesignConsoleFilesScreen : DesignConsoleScreen {
	public DesignConsoleFilesScreen() 
		: base("Files") {
		AddText("<b>Data Path:</b>\n"+Application.dataPath);
		AddText("<b>Persistent Data Path:</b>\n"+ApplicationUtils.PersistentDataPath);
		AddText("<b>(Device Reported):</b>\n"+Application.persistentDataPath);
		AddText("<b>Streaming Assets Path:</b>\n"+Application.streamingAssetsPath);
		AddText("<b>Temporary Cache Path:</b>\n"+Application.temporaryCachePath);
		AddButton("Browse Persistent Data", BrowseData, ApplicationUtils.PersistentDataPath);
	}
	
	private GameplayConfigurationConstants Consts { get { return GameplayConfigurationConstants.Instance; } }
	
	private void BrowseData(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		string path = (string)parameters.Context;
		DirectoryInfo dir = new DirectoryInfo(path);
		// The title is the path relative to the device-reported persistent data folder, made by
		// cutting off that folder's length in leading characters.
		DesignConsoleScreen newScreen = new DesignConsoleScreen(dir.FullName.Substring(Application.persistentDataPath.Length));
		var controls = CreateAllEntries(dir);
		foreach (var control in controls) {
			newScreen.AddControl(control);
		}
		parameters.Displayer.PushScreen(newScreen);
	}
	
	private DesignConsoleControl[] CreateAllEntries(DirectoryInfo dir) {
		List<DesignConsoleControl> result = new List<DesignConsoleControl>();
		
		// Subdirectories come first, each as a button that calls BrowseData again on its own full
		// path, so nesting works to any depth.
		foreach (var subDir in dir.GetDirectories()) {
			var button = new DesignConsoleButtonControl(subDir.Name, BrowseData, subDir.FullName);
			result.Add(button);
		}
		
		foreach (var file in dir.GetFiles()) {
			// Files follow, indented and labelled with their size in bytes, for example "
			// <b>save.dat</b> - 2048b".
			result.Add(new DesignConsoleButtonControl("     <b>"+file.Name+"</b> - "+file.Length+"b", ShowFile, file));
		}
		return result.ToArray();
	}
	
	private void ShowFile(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		FileInfo file = (FileInfo)parameters.Context;
		DesignConsoleScreen newScreen = new DesignConsoleScreen(file.FullName.Substring(Application.persistentDataPath.Length));
		newScreen.AddText("<b>Size</b>: "+file.Length);
		newScreen.AddText("<b>Attributes</b>: "+file.Attributes);
		newScreen.AddText("<b>Creation Time</b>: "+file.CreationTime);
		newScreen.AddText("<b>Last Write Time</b>: "+file.LastWriteTime);
		newScreen.AddButton("View File", ViewFile, file);
		newScreen.AddButton("Delete File", ConfirmDeleteFile, file);
		parameters.Displayer.PushScreen(newScreen);
	}
	
	private void ViewFile(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		FileInfo file = (FileInfo)parameters.Context;
		DesignConsoleScreen newScreen = new DesignConsoleScreen(file.FullName.Substring(Application.persistentDataPath.Length));
		// Reads the whole file as text into a single label, and the using block closes the reader
		// before the screen is pushed.
		using (StreamReader sr = file.OpenText()) {
			newScreen.AddText(sr.ReadToEnd());
		}
		parameters.Displayer.PushScreen(newScreen);
	}
	
	private void ConfirmDeleteFile(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		FileInfo file = (FileInfo)parameters.Context;
		DesignConsoleScreen newScreen = new DesignConsoleScreen("Confirm Delete");
		newScreen.AddText("Are you sure you want to delete");
		newScreen.AddText(file.FullName);
		newScreen.AddButton("Delete", subparams => {
			file.Delete();
			// The three pops remove this confirmation, the file detail screen and the now outdated
			// directory listing, in that order.
			subparams.Displayer.PopScreen();
			subparams.Displayer.PopScreen();
			subparams.Displayer.PopScreen();
			// Reuses the original click parameters with the folder path as context, because
			// BrowseData casts Context to a string path; it then pushes a fresh listing without
			// the deleted file.
			parameters.Context = file.DirectoryName;
			BrowseData(parameters);
		}, null);
		newScreen.AddButton("Cancel", subparams => {
			subparams.Displayer.PopScreen();
		}, null);
		parameters.Displayer.PushScreen(newScreen);
	}
}
