/*
 * Loads a table of per-item cooldown values once, when the manager is built, from the text
 * resource item_cooldowns.txt, and answers lookups by item id. The constructor runs SetUp at once,
 * so a lookup never sees a half-filled table. Each line is read as "id,value", and an id missing
 * from the table gets a fixed 10.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Assets.Main.Script
{
    class ItemCooldownManager
    {
        private IDictionary<int, float> m_itemCooldowns;

        public ItemCooldownManager()
        {
            m_itemCooldowns = new Dictionary<int, float>();
            SetUp();
        }

        private void SetUp()
        {
            TextAsset textData;
            textData = ResourceLocator.LoadTextAssetImmediately("item_cooldowns.txt");
            using (var reader = new StringReader(textData.text))
            {
                while (true)
                {
                    var theLine = reader.ReadLine();
                    if (theLine == null)
                        break;
                    var splitLine = theLine.Split(','); // split into the key and value

                    // Lines that do not split into exactly two fields, such as blank lines, are
                    // skipped without error.
                    if (splitLine.Count() ==2)
                    {
                        int key = int.Parse(splitLine[0]);
                        // The invariant culture makes '.' the decimal separator whatever the
                        // device locale; a repeated id makes Add throw.
                        float value = float.Parse(splitLine[1], System.Globalization.CultureInfo.InvariantCulture);
                        m_itemCooldowns.Add(key, value);
                    }
                }
            }
        }

        public float GetCooldownForItemId(int id)
        {
            if (m_itemCooldowns.ContainsKey(id))
                return m_itemCooldowns[id];
            else // default in the event of an unregistered item ...
                return 10.0f;

        }
    }
}
