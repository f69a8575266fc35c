/*
 * Serializable pairing of an Ink with an integer count.
 */
using System;

[Serializable]
    public class InkEntry
    {
        public Ink ink;
        public int count;
    }
