/*
 * Loads the loading-screen and patching tip files into lists of lines. Each file is read only
 * while its list is empty, so later calls reuse what is already there. Every line is kept as read,
 * blank ones included. UnloadTextFiles clears and drops any list that holds lines.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

internal class TipsLoader
{
    List<String> m_tipsText = new List<String>();
    public List<String> TipsText
    {
        get { return m_tipsText; }
    }

    List<String> m_patchTipsText = new List<string>();
    public List<String> PatchTipsText
    {
        get { return m_patchTipsText; }
    }

    public void loadTipsText()
    {
        if (TipsText.Count == 0)
        {
            TextAsset textAsset = ResourceLocator.LoadTextAssetImmediately("loading_tips.txt");
            using (StringReader reader = new StringReader(textAsset.text))
            {
                string someText;
                // ReadLine returns null only at the end of the text, which ends the loop.
                while (true)
                {
                    someText = reader.ReadLine();
                    if (someText == null)
                    {
                        break;
                    }
                    TipsText.Add(someText);
                }
            }
        }
    }

    public void loadPatchTipsText()
    {
        if (PatchTipsText.Count == 0)
        {
            TextAsset textAsset = ResourceLocator.LoadTextAssetImmediately("patching_tips.txt");
            using (StringReader reader = new StringReader(textAsset.text))
            {
                string someText;
                while (true)
                {
                    someText = reader.ReadLine();
                    if (someText == null)
                    {
                        break;
                    }
                    PatchTipsText.Add(someText);
                }
            }
        }
    }

    internal void UnloadTextFiles()
    {
        // An empty list is left in place.
        if (m_tipsText.Count > 0)
        {
            m_tipsText.Clear();
            m_tipsText = null;
        }

        if (m_patchTipsText.Count > 0)
        {
            m_patchTipsText.Clear();
            m_patchTipsText = null;
        }
    }
}
