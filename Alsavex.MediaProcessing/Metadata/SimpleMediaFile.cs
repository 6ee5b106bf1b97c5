/*
 * Opens one media file through a MediaInfo handle and builds a wrapper for its general stream,
 * then one wrapper for each video, audio, text, image, other and menu stream. The general stream's
 * counts size and drive those lists. Every wrapper is built on the same handle, which stays open
 * until disposal. Disposal releases the wrappers first, then closes and releases the handle.
 */
using System;
using System.Collections.Generic;
using MediaInfoDotNet;
using MediaInfoDotNet.Models;
using MediaInfoLib;

namespace Alsavex.MediaProcessing.Metadata
{
    public class SimpleMediaFile : IDisposable
    {
        private readonly MediaInfoLib.MediaInfo _mediaInfo;
        private bool _disposed;

        /// <summary>
        /// The file is opened and every wrapper is built here, so a constructed object is ready to
        /// read.
        /// </summary>
        public SimpleMediaFile(string filePath)
        {
            if (filePath == null) throw new ArgumentNullException($"{nameof(filePath)} cannot be null.");
            FilePath = filePath;
            _mediaInfo = new MediaInfoLib.MediaInfo();
            _mediaInfo.Open(filePath);
            ProcessMediaInfo();
        }

        private void ProcessMediaInfo()
        {
            // Index 0 is the general stream. Its counts must be read before any list is filled.
            // For example, a VideoCount of 2 yields VideoStream wrappers at indexes 0 and 1.
            General = new GeneralStream(_mediaInfo, 0);
            Video = new List<VideoStream>(General.VideoCount);
            for (var i = 0; i < General.VideoCount; i++) Video.Add(new VideoStream(_mediaInfo, i));
            Audio = new List<AudioStream>(General.AudioCount);
            for (var i = 0; i < General.AudioCount; i++) Audio.Add(new AudioStream(_mediaInfo, i));
            Text = new List<TextStream>(General.TextCount);
            for (var i = 0; i < General.TextCount; i++) Text.Add(new TextStream(_mediaInfo, i));
            Image = new List<ImageStream>(General.ImageCount);
            for (var i = 0; i < General.ImageCount; i++) Image.Add(new ImageStream(_mediaInfo, i));
            Other = new List<OtherStream>(General.OtherCount);
            for (var i = 0; i < General.OtherCount; i++) Other.Add(new OtherStream(_mediaInfo, i));
            Menu = new List<MenuStream>(General.MenuCount);
            for (var i = 0; i < General.MenuCount; i++) Menu.Add(new MenuStream(_mediaInfo, i));
        }

        public string FilePath { get; private set; }
        public GeneralStream General { get; private set; }
        public List<VideoStream> Video { get; private set; }
        public List<AudioStream> Audio { get; private set; }
        public List<TextStream> Text { get; private set; }
        public List<ImageStream> Image { get; private set; }
        public List<OtherStream> Other { get; private set; }
        public List<MenuStream> Menu { get; private set; }

        /// <summary>
        /// Reads the general stream's counts, not the list sizes, so a file with only a general
        /// stream gives false.
        /// </summary>
        public bool HasStreams => General.VideoCount > 0 || General.AudioCount > 0 || General.TextCount > 0 ||
                                  General.OtherCount > 0 || General.ImageCount > 0 || General.MenuCount > 0;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag turns repeat calls into no-ops. When disposing is false, the stream
        /// wrappers are skipped and only the handle is closed and released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                General.Dispose();
                Video.ForEach(s => s.Dispose());
                Audio.ForEach(s => s.Dispose());
                Text.ForEach(s => s.Dispose());
                Image.ForEach(s => s.Dispose());
                Other.ForEach(s => s.Dispose());
                Menu.ForEach(s => s.Dispose());
            }
            _mediaInfo?.Close();
            _mediaInfo?.Dispose();
            _disposed = true;
        }
    }
}
