/*
 * Reads text straight from the file system by path, so both loading methods return the whole file
 * as one string.
 */
using System.IO;
using UnityEngine;

public class TestsTextFileReader : ITextFileReader
{
    public TestsTextFileReader() { }

    public string LoadTextAssetImmediately(string path)
    {
        return LoadData(path);
    }

    public string LoadResourceImmediate(string path)
    {
        return LoadData(path);
    }

    private string LoadData(string path)
    {
        return File.ReadAllText(path);
    }
}
