/*
 * Serializable holder for the saved window size and split-view divider position.
 */
using System;

namespace Client.Objects
{
    [Serializable]
    public class LayoutInfo
    {
        
        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }
        
        public int SplitViewDividerX { get; set; }
    }
}
