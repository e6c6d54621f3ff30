/*
 * Passes text loads through to the ITextFileReader it was built with and returns that reader's
 * string unchanged.
 */
using UnityEngine;

public class TextFileManager : ITextFileManager
{
    private readonly ITextFileReader textFileReader;
    
    public TextFileManager(ITextFileReader textFileReader)
    {
        this.textFileReader = textFileReader;
    }

    public string LoadTextAssetImmediately(string path)
    {
        return textFileReader.LoadTextAssetImmediately(path);
    }
}
