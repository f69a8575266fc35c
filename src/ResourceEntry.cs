/*
 * Serializable pairing of a Resource with an integer count.
 */
using System;

[Serializable]
    public class ResourceEntry
    {
        public Resource resource;
        public int count;
    }
