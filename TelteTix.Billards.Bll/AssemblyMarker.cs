namespace TelteTix.Billards.Bll { internal static class AssemblyMarker { } }
