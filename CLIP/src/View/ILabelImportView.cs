/*
 * Lets callers drive a label import view without its concrete type, including preview-mode setup
 * and closing through a callback.
 */
using System;
using System.Windows;

namespace CLIP.View
{
    public interface ILabelImportView
    {
        Action CloseAction { get; set; }
        void InitViewModel(bool isPreviewMode = false);
        void ClearSelectedFiles();
        void CLIP_OnChecked(object sender, RoutedEventArgs e);
    }
}
