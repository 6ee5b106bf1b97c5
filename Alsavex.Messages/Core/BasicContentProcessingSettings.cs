using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Alsavex.Messages.Validation;

namespace Alsavex.Messages.Core
{
    /// <summary>
    /// Processing options shared by the legacy-key and DRM settings types.
    /// </summary>
    public abstract class BasicContentProcessingSettings
    {
        protected BasicContentProcessingSettings()
        {
        }

        /// <summary>
        /// Copies the shared fields; the representations list is shared by reference, not copied.
        /// </summary>
        protected BasicContentProcessingSettings(BasicContentProcessingSettings settings)
        {
            DeleteFilesFromSourceWhenDone = settings.DeleteFilesFromSourceWhenDone;
            KeyId = settings.KeyId;
            OptimizeFor = settings.OptimizeFor;
            OutputFormat = settings.OutputFormat;
            VideoAspectRatio = settings.VideoAspectRatio;
            VideoFormat = settings.VideoFormat;
            VideoRepresentations = settings.VideoRepresentations;
        }

        /// <summary>
        /// Output format for encoding and packaging
        /// </summary>
        [Required, ValidEnumValue]
        public OutputFormat OutputFormat { get; set; }

        /// <summary>
        /// If not set, the encoding service will default to H.264
        /// </summary>
        public VideoFormat VideoFormat { get; set; }

        /// <summary>
        /// How the user would like to optimize video encoding settings
        /// for their file. If no optimization preference is set,
        /// the encoding service will default to "Balance"
        /// </summary>
        public OptimizeFor OptimizeFor { get; set; }

        /// <summary>
        /// Set the Guid key id used as content encryption key id (Optional, when no content encryption happens). 
        /// </summary>
        public Guid? KeyId { get; set; }

        /// <summary>
        /// Optional aspect ratio for the production delivery. Will be directly taken over. If no aspect ratio is set,
        /// the encoding service will use the source aspect ratio.
        /// </summary>
        public double? VideoAspectRatio { get; set; }

        /// <summary>
        /// Optional list of video representations. 
        /// If no list is provided, the encoding service will calculate the representations to use.
        /// </summary>
        public List<VideoRepresentation> VideoRepresentations { get; set; }

        /// <summary>
        /// Set if source files should be deleted when content processing successfully finishes.
        /// </summary>
        public bool DeleteFilesFromSourceWhenDone { get; set; }
    }
}
