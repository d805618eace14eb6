/*
 * Rejects text that contains any listed word, loading the word list from the "swearfilter" text
 * resource on first use and keeping it for all later calls.
 */
using System;
using UnityEngine;

public class SwearFilter : MonoBehaviour {

    private static string[] badWords;

    private static string[] BadWords { 
        get { 
            if (badWords == null) {
                var textInTxtFile = Resources.Load<TextAsset>("swearfilter");
                badWords = textInTxtFile.text.Split(new []{'\n'}, StringSplitOptions.RemoveEmptyEntries);
            }
            return badWords;
        } 
    }
	
	public static bool CheckIfAllowed (string str)
	{
        // Only the input is lowercased, so list entries match only if stored lowercase, and a
        // listed word inside a longer word also fails.
        str = str.ToLower();
        foreach (var badWord in BadWords) {
            if (str.IndexOf(badWord) > -1) {
                return false;
            }
        }
        return true;
	}
}
