/*
 * Declares the video document type with the video file filter and .avi as default, and marks it as
 * supporting external opening but not embedding.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class VideoDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public VideoDocumentTypeDescriptor()
            : base(BusinessResources.DocumentConnectionType_Video, DocumentConnectionType.Video, SvgNames.Video)
        {
            this.Filter = FilterConsts.VIDEO_FILTER;
            this.SupportExternal = true;
            // Embedding is switched off explicitly, leaving external opening as the supported
            // route.
            this.SupportEmbedded = false;
        }

        public override string DefaultExtension => ".avi";
    }
}
