/*
 * Interface that reads a file into an int-to-string map and then looks up IDs in that map.
 */
using System.Collections;
using System.Collections.Generic;

public interface IStringManager
{
    IDictionary<int, string> ReadStringIDsIntoVector(string theFileName);
    string GetStringForID(IDictionary<int, string> theVector, int theID);
}
