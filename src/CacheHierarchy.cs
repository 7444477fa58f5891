/*
 * Builds a tree of CacheDirectory nodes that mirrors a cache's folders, and counts the info files
 * found in each subtree. GetCorruptedDirectories walks the tree depth-first, listing a parent
 * before its children. The Cache constructor marks the top node as the root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SystemIO = System.IO;

[Serializable]
public class CacheHierarchy
{
    public CacheDirectory CurrentDirectory;
    public CacheHierarchy[] Children;

    public int RecursiveInfoFileCount;

    /// <summary>
    /// Builds the whole subtree eagerly by recursion. RecursiveInfoFileCount sums this node's file
    /// and every descendant's; a root with a file and two children that each have one gives 3.
    /// Children stays null for a leaf.
    /// </summary>
    public CacheHierarchy(CacheDirectory cacheDirectory)
    {
        this.CurrentDirectory = cacheDirectory;
        if (CurrentDirectory.InfoFileExists)
            ++RecursiveInfoFileCount;

        var children = cacheDirectory.GetChildren();
        if (children == null || children.Length == 0)
        {
            return;
        }
        var items = new List<CacheHierarchy>();
        foreach (var child in children)
        {
            var item = new CacheHierarchy(child);
            items.Add(item);
            this.RecursiveInfoFileCount += item.RecursiveInfoFileCount;
        }
        Children = items.ToArray();
    }

    public CacheHierarchy(string path, bool isRoot = false)
        : this(new CacheDirectory(path, isRoot)) { }

    public CacheHierarchy(UnityEngine.Cache cache)
        : this(cache.path, true) { }

    public override string ToString()
    {
        return CurrentDirectory.ToString();
    }

    public CacheDirectory[] GetCorruptedDirectories(bool recursive = true)
    {
        var items = new List<CacheDirectory>();
        if (this.CurrentDirectory.InfoFileCorrupted)
        {
            items.Add(CurrentDirectory);
        }

        // Children is null on leaves, hence the check.
        if (recursive && this.Children != null)
        {
            foreach (var child in this.Children)
            {
                items.AddRange(child.GetCorruptedDirectories(recursive));
            }
        }

        return items.ToArray();
    }
}
