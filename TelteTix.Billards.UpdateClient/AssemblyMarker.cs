namespace TelteTix.Billards.UpdateClient { internal static class AssemblyMarker { } }
