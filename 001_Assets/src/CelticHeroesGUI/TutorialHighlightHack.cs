/*
 * Puts arrow markers over tutorial targets while the player works through two quests, driven each
 * frame by Update. For quest 1305, stage progress selects wolves and then Darkfell Picts.
 * changeStage clears the old markers and marks only the closest few of the new kind among the
 * children of the scene's "Mobs and Players" root. A marker is dropped when its mob dies or when
 * the player targets it. For quest 1302, once its first stage is done, a marker goes on Andra the
 * Scout. Targeting Andra in a normal or talking state ends the tutorial and removes this
 * component.
 */
using CelticHeroesGUI;
using Assets.Engine.Enums;
using UnityEngine;
using System.Collections.Generic;

namespace CelticHeroesGUI
{
   public class TutorialHighlightHack : MonoBehaviour 
   {
      private CPlayableCharacter player;
      public GameObject highlightMob;
      public GameObject highlightNPC;
      private GameObject rootMobsAndPlayer;
      private hackStage currentStage;
      /// <summary>
      /// mobs and mobObjects are parallel lists: entry i of one belongs to entry i of the other.
      /// Every removal must hit both lists at the same index.
      /// </summary>
      private List<CCharacter> mobs;
      private List<GameObject> mobObjects;
      private GameObject andraObject;
      private string wolfString = "Wolfhound";
      private string darkfellString = "Darkfell Pict";
      private string npcString = string.Empty;

      /// <summary>
      /// Loads the arrow prefab and uses the same prefab for the NPC marker. Instantiated copies
      /// carry the prefab's name plus a suffix, which is why hasHighlight and getHighlight match
      /// children with Contains.
      /// </summary>
      public void Start()
      {
         highlightMob = Resources.Load<GameObject>("prefabs/Tutorial/ArrowPointingDown");
         if (highlightMob == null)
         {
            Debug.Log("no highlight mob found");
         }

         highlightNPC = highlightMob;
      }

      //call initialize after the game is running
      internal void Initialize()
      {
         if (CGame.Instance != null)
         {
            // this will mean that our ref to the player is maintained
            // even after a zone switch
            player = CGame.Instance.GetPlayer();
         }
         // Update does nothing until both the player and this root are set. Stage changes walk the
         // root's direct children to find mobs and Andra.
         rootMobsAndPlayer = GameObject.Find("Mobs and Players");
         if (rootMobsAndPlayer == null)
         {
            CUtilities.logDebug("tutorialHackHighlight ln.26 couldn't find the rootMobsAndPlayer");
         }
      }

      public void Update()
      {
         if (player != null && rootMobsAndPlayer != null)
         {
            // The stage checks run in order every frame. changeStage is called only when the
            // wanted stage differs from the current one, because each call rebuilds both lists and
            // all markers.
            if (CGame.Instance.m_quests.GetQuest(1305) != null)
            {
               Quest g1305 = CGame.Instance.m_quests.GetQuest(1305);
               //work out where we are
               if (!g1305.stages[0].bTaskDone)
               {
                  if (currentStage != hackStage.trackingWolves)
                  {
                     changeStage(hackStage.trackingWolves);
                  }
               }
               if (g1305.stages[0].bTaskDone && !g1305.stages[1].bTaskDone)
               {
                  if (currentStage != hackStage.trackingPicts)
                  {
                     changeStage(hackStage.trackingPicts);
                  }
               }
               // Once stage 1 is done, the markers are cleared only if picts were being tracked;
               // any other stage is left as it is.
               if (g1305.stages[1].bTaskDone)
               {
                  //this quest is done!!
                  if (currentStage == hackStage.trackingPicts)
                  {
                     changeStage(hackStage.nothing);
                  }
               }
               //now look out for a kill
               if (currentStage == hackStage.trackingWolves || currentStage == hackStage.trackingPicts)
               {
                  // Targeting a marked mob drops its marker and both of its list entries. For
                  // example, with wolves tracked at indices 0 and 1, targeting the one at index 1
                  // leaves only index 0 tracked.
                  if (player.GetCharacterTarget() != null)
                  {
                     GameObject targetRoot = player.GetCharacterTarget().GetModelBase().m_rootObject;
                     //if it's a wolf or a darkfell
                     if (targetRoot.name.Contains(wolfString) || targetRoot.name.Contains(darkfellString))
                     {
                        //check it has an arrow on
                        if (hasHighlight(targetRoot))
                        {
                           int theIndex = -1;
                           for (int i = 0; i < mobObjects.Count; i++)
                           {
                              if (mobObjects[i] == targetRoot)
                              {
                                 theIndex = i;
                              }
                           }
                           //make sure it's found and remove it
                           if (theIndex >= 0)
                           {
                              mobs.RemoveAt(theIndex);
                              mobObjects.RemoveAt(theIndex);
                              removeHighlight(targetRoot);
                           }
                        }
                     }
                  }
               }
            }
            if (CGame.Instance.m_quests.GetQuest(1302) != null)
            {
               Quest g1302 = CGame.Instance.m_quests.GetQuest(1302);
               //work out where we are
               if (g1302.stages[0].bTaskDone && !g1302.stages[1].bTaskDone)
               {
                  if (currentStage != hackStage.trackingAndra)
                  {
                     // allDoneHere blocks the Andra search, so her marker is not put back after
                     // the tutorial has ended.
                     if (currentStage == hackStage.allDoneHere)
                     {
                        return;
                     }
                     // The stage changes only when the search succeeds, so the scene is searched
                     // again each frame until Andra appears.
                     if (andraObject == null)
                        if (findAndraInScene()) changeStage(hackStage.trackingAndra);
                  }
               }
            }

            if (currentStage == hackStage.trackingAndra && andraObject != null)
            {
               if (player.GetCharacterTarget() == null)
               {
                  return;
               }
               // Targeting Andra finishes the tutorial only in the normal or talking behaviour
               // state.
               if (player.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL ||
                   player.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING)
               {
                  if (player.GetCharacterTarget().GetModelBase().m_rootObject.name.Contains("Andra"))
                  {
                     changeStage(hackStage.allDoneHere);
                     DestorySelf();
                  }
               }
            }
         }

         // Death checks run every frame while tracked mobs remain, whatever the quest state.
         if (mobs != null && mobs.Count > 0)
         {
            UpdateMobDeaths();
         }
      }

      /// <summary>
      /// Scans for tracked mobs whose behaviour state is dead and which still carry a marker, and
      /// destroys that marker. Null entries, from objects without a mob id, are skipped.
      /// </summary>
      private void UpdateMobDeaths()
      {
         int mobToRemove = -1;
         for (int i = 0; i < mobs.Count; i++)
         {
            CCharacter mob = mobs[i];
            if (mob != null && mob.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
            {
               if (hasHighlight(mobObjects[i]))
               {
                  //remove this mess
                  removeHighlight(mobObjects[i]);
                  //remove the mob altogether
                  mobToRemove = i;
               }
            }
         }
         //bit clumsy but, there shouldn't be two dying a the same time!
         if (mobToRemove >= 0)
         {
            mobs.RemoveAt(mobToRemove);
            mobObjects.RemoveAt(mobToRemove);
         }
      }

      /// <summary>
      /// Takes the first direct child of the root whose name contains "Andra the Scout" and keeps
      /// it in andraObject for the marker and for the targeting check.
      /// </summary>
      private bool findAndraInScene()
      {
         foreach (Transform child in rootMobsAndPlayer.transform)
         {
            if (child.gameObject.name.Contains("Andra the Scout"))
            {
               andraObject = child.gameObject;
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// First tears down the current stage's markers, then replaces both lists, then builds the
      /// new stage. Wolves keep the 2 closest, picts the 4 closest, and Andra gets one NPC marker
      /// at her origin. The lists are replaced even for nothing and allDoneHere, so no stale
      /// entries survive a change.
      /// </summary>
      private void changeStage(hackStage stage)
      {
         switch (currentStage)
         {
            case hackStage.trackingWolves:
            case hackStage.trackingPicts:
               foreach (GameObject m in mobObjects)
               {
                  removeHighlight(m);
               }
               break;
            case hackStage.trackingAndra:
               removeAndraHighlight(andraObject);
               andraObject = null;
               break;
         }
         currentStage = stage;
         mobs = new List<CCharacter>();
         mobObjects = new List<GameObject>();
         switch (stage)
         {
            case hackStage.trackingWolves:
               foreach (Transform child in rootMobsAndPlayer.transform)
               {
                  if (child.gameObject.name.Contains(wolfString))
                  {
                     mobObjects.Add(child.gameObject);
                  }
               }
               stripOutClosestMobs(2);
               addHighlightsToMobs();
               break;
            case hackStage.trackingPicts:
               foreach (Transform child in rootMobsAndPlayer.transform)
               {
                  if (child.gameObject.name.Contains(darkfellString))
                  {
                     mobObjects.Add(child.gameObject);
                  }
               }
               stripOutClosestMobs(4);
               addHighlightsToMobs();
               break;
            case hackStage.trackingAndra:
               // andraObject must already be set here; Update enters this stage only after
               // findAndraInScene has succeeded.
               GameObject pointer = (GameObject)Instantiate(highlightNPC);
               pointer.transform.parent = andraObject.transform;
               pointer.transform.localPosition = Vector3.zero;
               break;
         }
      }

      private void addHighlightsToMobs()
      {
         foreach (GameObject mob in mobObjects)
         {
            int id = getMobId(mob);
            // Only mobs with a "mob N" child get a CCharacter; the others get a null entry so
            // mobs and mobObjects keep the same indices.
            CCharacter newMob = null;
            if (id > 0)
            {
               newMob = CGame.Instance.GetMobForID(id);
            }
            mobs.Add(newMob);
            // Skipping objects that already carry a marker keeps a repeated stage change from
            // stacking arrows on the same mob.
            if (!hasHighlight(mob))
            {
               GameObject pointer = (GameObject)Instantiate(highlightMob);
               //This bit 'attaches' the highlight to the GameObject
               pointer.transform.parent = mob.transform;
               pointer.transform.localPosition = Vector3.zero;
            }
         }
      }

      /// <summary>
      /// Keeps only the given number of closest mobs
      /// </summary>
      private void stripOutClosestMobs(int no)
      {
         // Sorts the distances to find a cutoff, the distance of the no-th closest mob, then drops
         // every mob farther away. For example, distances 5, 9, 3, 7 with no 2 sort to 3, 5, 7, 9,
         // giving a cutoff of 5 and keeping the mobs at 3 and 5. Mobs tied at the cutoff all stay.
         List<float> distances = new List<float>();
         foreach (GameObject mob in mobObjects)
         {
            float distance = Vector3.Distance(mob.transform.position, player.GetPos());
            distances.Add(distance);
         }
         distances.Sort();
         // With fewer mobs than asked for, all are kept; with none, the method returns before
         // indexing the empty list.
         if (distances.Count < no)
         {
            no = distances.Count;
         }
         if (no <= 0)
         {
            return;
         }
         float dist = distances[no - 1];

         // Walking backwards lets RemoveAt run without shifting the indices still to be visited.
         for (int i = mobObjects.Count - 1; i >= 0; i--)
         {
            float distance = Vector3.Distance(mobObjects[i].transform.position, player.GetPos());
            if (distance > dist) mobObjects.RemoveAt(i);
         }
      }

      /// <summary>
      /// Looks only at direct children, and only for the mob prefab's name.
      /// </summary>
      private bool hasHighlight(GameObject go)
      {
         foreach (Transform child in go.transform)
         {
            if (child.name.Contains(highlightMob.name))
            {
               return true;
            }
         }
         return false;
      }

      private void removeHighlight(GameObject parent)
      {
         if(parent == null)
         {
            return;
         }
         GameObject highlight = getHighlight(parent.gameObject);
         if (highlight == null)
         {
            return;
         }
         Destroy(highlight);
      }

      /// <summary>
      /// Unlike removeHighlight, this has no null guard, so parent must not be null.
      /// </summary>
      private void removeAndraHighlight(GameObject parent)
      {
         GameObject highlight = getHighlight(parent.gameObject);
         if (highlight == null)
         {
            return;
         }
         Destroy(highlight);
      }

      /// <summary>
      /// Tries the mob prefab's name first and then the NPC prefab's name. While the assignment
      /// made in Start stands, both passes match the same name.
      /// </summary>
      private GameObject getHighlight(GameObject go)
      {
         foreach (Transform child in go.transform)
         {
            if (child.name.Contains(highlightMob.name))
            {
               return child.gameObject;
            }
         }
         foreach (Transform child in go.transform)
         {
            if (child.name.Contains(highlightNPC.name))
            {
               return child.gameObject;
            }
         }
         return null;
      }

      /// <summary>
      /// Reads the id from the first direct child whose name contains "mob ". TrimStart strips
      /// leading m, o, b and space characters, so "mob 42" gives 42. Returns -1 when no such child
      /// exists. A child whose remaining text is not a number makes int.Parse throw.
      /// </summary>
      private int getMobId(GameObject gameObject)
      {
         foreach (Transform child in gameObject.transform)
         {
            if (child.gameObject.name.Contains("mob "))
            {
               string mobName = child.gameObject.name;
               mobName = mobName.TrimStart(new char[] { 'm', 'o', 'b', ' ' });
               int mobId = int.Parse(mobName);
               return mobId;
            }
         }
         return -1;
      }

      private enum hackStage
      {
         nothing, trackingWolves, trackingPicts, trackingAndra, allDoneHere
      }

      /// <summary>
      /// Removes any remaining markers, forces the allDoneHere stage and empties both lists. It
      /// then destroys only this component, not the GameObject it sits on.
      /// </summary>
      private void DestorySelf()
      {
         //remove and clean up
         if (mobObjects.Count > 0)
         {
            foreach (GameObject m in mobObjects)
            {
               removeHighlight(m);
            }
         }
         if (andraObject != null)
         {
            removeAndraHighlight(andraObject);
         }

         if (currentStage != hackStage.allDoneHere)
         {
            changeStage(hackStage.allDoneHere);
         }

         mobObjects.Clear();
         mobs.Clear();

         Destroy(this);
      }
   }
}
