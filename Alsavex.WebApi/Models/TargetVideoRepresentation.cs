/*
 * One output rendition with bounded bitrate, height and width.
 */
using System.ComponentModel.DataAnnotations;

namespace Alsavex.WebApi.Models
{
    public sealed class TargetVideoRepresentation
    {
        /// <summary>
        /// An omitted int binds as 0, which Range rejects, so each of the three values must in
        /// effect be supplied within its bounds.
        /// </summary>
        [Required]
        [Range(100, 25000, ErrorMessage = "The bitrate can be between {1}Kbps and {2}Kbps.")]
        public int BitrateInKbps { get; set; }

        [Required]
        [Range(10, 4000, ErrorMessage = "The height can be between {1}px and {2}px.")]
        public int Height { get; set; }
        
        [Required]
        [Range(10, 6000, ErrorMessage = "The width can be between {1}px and {2}px.")]
        public int Width { get; set; }
    }
}
