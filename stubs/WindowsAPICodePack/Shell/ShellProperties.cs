// Stand-in for Microsoft.WindowsAPICodePack, which no registry serves: the media and video
// properties of a shell item.
using System;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellProperties
    {
        internal ShellProperties(ShellObject item)
        {
            System = new PropertySystem(item);
        }

        public PropertySystem System { get; }
    }

    public class PropertySystem
    {
        internal PropertySystem(ShellObject item)
        {
            Media = new PropertySystemMedia(item);
            Video = new PropertySystemVideo(item);
        }

        public PropertySystemMedia Media { get; }

        public PropertySystemVideo Video { get; }
    }

    public class PropertySystemMedia
    {
        internal PropertySystemMedia(ShellObject item)
        {
            Duration = new ShellProperty<ulong?>(item, new Guid("64440490-4C8B-11D1-8B70-080036B11A03"), 3);
        }

        /// <summary>
        /// System.Media.Duration, in 100-nanosecond units.
        /// </summary>
        public ShellProperty<ulong?> Duration { get; }
    }

    public class PropertySystemVideo
    {
        internal PropertySystemVideo(ShellObject item)
        {
            FrameRate = new ShellProperty<uint?>(item, new Guid("64440491-4C8B-11D1-8B70-080036B11A03"), 44);
        }

        /// <summary>
        /// System.Video.FrameRate, in frames per 1000 seconds.
        /// </summary>
        public ShellProperty<uint?> FrameRate { get; }
    }

    /// <summary>
    /// One property of a shell item, read when asked for.
    /// </summary>
    public class ShellProperty<T>
    {
        private readonly ShellObject item;
        private readonly Guid formatId;
        private readonly uint propertyId;

        internal ShellProperty(ShellObject item, Guid formatId, uint propertyId)
        {
            this.item = item;
            this.formatId = formatId;
            this.propertyId = propertyId;
        }

        public T Value => (T)ValueAsObject;

        public object ValueAsObject => item.Read(formatId, propertyId);
    }
}
