/*
 * Loads a text asset through ResourceLocator and returns its text. Both methods take the same path
 * and behave the same way.
 */
using UnityEngine;

public class UnityTextFileReader : ITextFileReader
{
    public UnityTextFileReader() { }

    public string LoadTextAssetImmediately(string path)
    {
        TextAsset theAsset = ResourceLocator.LoadTextAssetImmediately(path);

        return theAsset.text;
    }

    public string LoadResourceImmediate(string path)
    {
        var theAsset = ResourceLocator.LoadTextAssetImmediately(path);
        return theAsset.text;
    }

}
