namespace Gemini.Olts
{
    /// <summary>
    /// Maps physical ports to engine slots and back; the two switches must stay mirror images so a
    /// round trip returns the same value.
    /// </summary>
    public static class GeminiEngineUtility
    {
        public static int GetEngineIndex(this PhysicalPorts port)
        {
            switch (port)
            {
                case PhysicalPorts.Left:
                    return 0;
                case PhysicalPorts.Right:
                    return 1;
                case PhysicalPorts.LeftCenter:
                    return 2;
                case PhysicalPorts.RightCenter:
                    return 3;
                case PhysicalPorts.Center:
                    return 4;
            }
            // Any port not listed, including Unknown, gets 5, which GetEnginePort turns back into
            // Unknown.
            return 5;
        }

        public static PhysicalPorts GetEnginePort(int index)
        {
            switch (index)
            {
                case 0:
                    return PhysicalPorts.Left;
                case 1:
                    return PhysicalPorts.Right;
                case 2:
                    return PhysicalPorts.LeftCenter;
                case 3:
                    return PhysicalPorts.RightCenter;
                case 4:
                    return PhysicalPorts.Center;
            }
            // Indexes outside 0..4 map to Unknown instead of throwing.
            return PhysicalPorts.Unknown;
        }
    }
}
