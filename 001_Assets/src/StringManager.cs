using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// This class is used to manage text files which are not localized. 
/// It loads ID/string pairs from text files into dictionaries and looks up strings by ID.
/// </summary>
public class StringManager : IStringManager
{
    private readonly ITextFileManager textFileManager;
    private readonly string root;
    private readonly string dirX;

    public StringManager(ITextFileManager textFileManager, string root, string dirX)
    {
        this.textFileManager = textFileManager;
        this.root = root;
        this.dirX = dirX;
    }

    public IDictionary<int, string> ReadStringIDsIntoVector(string theFileName)
    {
        // Path is root + dirX + "/" + name + ".txt"; root must end with its own separator and dirX
        // must not.
        string fullPathFilePath = string.Format("{0}{1}/{2}.txt", root, dirX, theFileName);

        Dictionary<int, string> theVector = new Dictionary<int, string>();

        string txtString = textFileManager.LoadTextAssetImmediately(fullPathFilePath);

        using (StringReader sr = new StringReader(txtString))
        {
            while (true)
            {
                try
                {
                    string theLine = sr.ReadLine();
                    if (theLine == null)
                    {
                        break;
                    }

                    // A line needs at least two commas: the ID before the first, the text after
                    // the second. The middle field is skipped.
                    int theIdx = theLine.IndexOf(",");

                    if (theIdx == -1)
                    {
                        // Lines with fewer than two commas are skipped silently; so are blank
                        // lines.
                        continue;
                    }

                    // First section of string is item ID number.
                    // The text after the second comma is the item string.
                    // Convert the ID into an integer value and store it with its associated string.
                    string theIDString = theLine.Substring(0, theIdx);
                    string theResto = theLine.Substring(theIdx + 1);

                    int theIdx2 = theResto.IndexOf(",");
                    if (theIdx2 == -1)
                    {
                        continue;
                    }

                    // A non-numeric ID throws FormatException, which the catch rethrows, so one
                    // bad line aborts the whole load.
                    int theNextID = int.Parse(theIDString);
                    // Commas after the second one stay in the text, e.g. "7,x,a,b" gives ID 7 with
                    // text "a,b".
                    string theString = theResto.Substring(theIdx2 + 1);

                    // Swap every occurrence of string "\n" with a newline.
                    theString = theString.Replace("\\n", "\n");

                    // A duplicate ID throws ArgumentException and aborts the load the same way.
                    theVector.Add(theNextID, theString);
                }
                catch (Exception e)
                {
                    var msg = e.ToString();
                    throw;
                }
            }
        }

        return theVector;
    }

    //Returns null if not found
    public string GetStringForID(IDictionary<int, string> theVector, int theId)
    {
        // Returns null rather than throwing, so callers must check for a missing ID.
        if (!theVector.ContainsKey(theId))
        {
            return null;
        }

        return theVector[theId];
    }
}
