/*
 * Declares a screen grabber. Init prepares it, a display is chosen by name, and GetNextFrame
 * returns each captured bitmap wrapped in a Result. ScreenChanged carries new bounds as a
 * Rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Snitch.Core.Abstractions.Interface
{
    /// <summary>
    /// Интерфейс захвата экрана
    /// </summary>
    public interface IScreenCapturer:IDisposable
    {
       event EventHandler<Rectangle> ScreenChanged;  
        bool CaptureFullscreen { get; set; }
        Rectangle CurrentScreenBounds { get; }
        string SelectedScreen { get; }
        /// <summary>
        /// This image-quality setting is a byte, the same type as the Shakal server option.
        /// </summary>
        byte Shakal { get; set; }
        bool DirectXMode { get; set; }     
        
        IEnumerable<string> GetDisplayNames();        
        Result<Bitmap> GetNextFrame();
        int GetScreenCount();
        int GetSelectedScreenIndex();        
        Rectangle GetVirtualScreenBounds();                

        void Init();        
        void SetSelectedScreen(string displayName);

        /// <summary>
        /// Освобождениe ресурсов
        /// </summary>
        void Dispose();
    }
}
