namespace TelteTix.Billards.Common { internal static class AssemblyMarker { } }
