/*
 * Keeps a bounded list of animation clips that are loaded by file name and keyed by file ID, so
 * repeated requests reuse an earlier load. On a miss, getAnimationClip evicts the entry with the
 * smallest timestamp once the list is full, then loads and appends a new entry; clearCache
 * disposes every entry and empties the list.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;

internal class AnimationCache
{
    private int m_CacheSize = 0;
    private List<AnimationCacheObject> m_AnimationCache = null;


    internal AnimationCache (int cacheSize)
    {
        m_CacheSize = cacheSize;
        // The capacity only presizes the list; getAnimationClip enforces the limit.
        m_AnimationCache = new List<AnimationCacheObject>(cacheSize);
    }

    internal AnimationClip getAnimationClip(CAnimationFileNameIDStorage fileStorage)
    {
        // Grab Item From Cache, or NULL
        int length =  m_AnimationCache.Count;
        for (int i = 0; i < length; ++i)
        {
            // A matching entry whose load failed holds a null clip and returns null here, and no
            // reload is tried.
            if (m_AnimationCache[i].m_fileID == fileStorage.m_fileID)
            {
                if (m_AnimationCache[i].m_clip != null)
                {
                    return (m_AnimationCache[i].m_clip);
                }
                return null;
            }
        }

        // If the cache is full, clean out the oldest

        if (m_AnimationCache.Count >= m_CacheSize)
        {
            int oldestIndex = 0;
            for (int i = 1; i < m_AnimationCache.Count;++i)
            {
                // The strict comparison keeps the earlier index on ties. Timestamps are set only
                // when an entry is created, so this removes the earliest-loaded entry, not the
                // least recently used one.
                if (m_AnimationCache[oldestIndex].timestamp > m_AnimationCache[i].timestamp)
                {
                    oldestIndex = i;
                }
            }
            m_AnimationCache[oldestIndex].dispose();
            m_AnimationCache.RemoveAt(oldestIndex);
        }

        // Create a new animation cache object

        AnimationCacheObject newAnimation = new AnimationCacheObject();
        newAnimation.m_filename = fileStorage.m_fileName;
        newAnimation.m_fileID = fileStorage.m_fileID;
        newAnimation.timestamp = NetTime.Now;

        // Load new Animation, if it fails to load, this will be null
        GameObject ani = null;
        ani = ResourceLocator.LoadMasterAssetAnimation(fileStorage.m_fileName);
        if (ani != null)
            newAnimation.m_clip = ani.animation.GetClip(fileStorage.m_fileName);
        m_AnimationCache.Add(newAnimation);
        // return the newly loaded animation
        return (newAnimation.m_clip);
    }

    internal void clearCache()
    {
        int length = m_AnimationCache.Count;
        for (int i=0; i < length; ++i)
        {
            m_AnimationCache[i].dispose();
        }
        m_AnimationCache.Clear();
    }

	
}
