namespace TelteTix.Billards.Model { internal static class AssemblyMarker { } }
