using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MelsaRa.FileBackup.WinApp
{
    /// <summary>
    /// A TextBlock whose text can be selected with the mouse and copied. WPF keeps the text
    /// editor that does this internal, so it is attached through reflection.
    /// </summary>
    public class SelectableTextBlock : TextBlock
    {
        /// <summary>
        /// If this internal type is missing, it and all members looked up from it are null, and the
        /// block stays a plain TextBlock.
        /// </summary>
        private static readonly Type EditorType = typeof(FrameworkElement).Assembly.GetType("System.Windows.Documents.TextEditor");
        private static readonly PropertyInfo IsReadOnlyProperty = EditorType?.GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly PropertyInfo TextViewProperty = EditorType?.GetProperty("TextView", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// The parameter types must match exactly, or this is null and no selection or copy
        /// commands are registered.
        /// </summary>
        private static readonly MethodInfo RegisterMethod = EditorType?.GetMethod("RegisterCommandHandlers", BindingFlags.Static | BindingFlags.NonPublic, null,
            new[] { typeof(Type), typeof(bool), typeof(bool), typeof(bool) }, null);
        private static readonly Type TextContainerType = typeof(FrameworkElement).Assembly.GetType("System.Windows.Documents.ITextContainer");
        private static readonly PropertyInfo TextContainerTextViewProperty = TextContainerType?.GetProperty("TextView");
        private static readonly PropertyInfo TextContainerProperty = typeof(TextBlock).GetProperty("TextContainer", BindingFlags.Instance | BindingFlags.NonPublic);

        static SelectableTextBlock()
        {
            // A TextBlock is not focusable by default; without focus, keyboard commands such as
            // copy do not reach it.
            FocusableProperty.OverrideMetadata(typeof(SelectableTextBlock), new FrameworkPropertyMetadata(true));
            RegisterMethod?.Invoke(null, new object[] { typeof(SelectableTextBlock), true, true, true });
            FocusVisualStyleProperty.OverrideMetadata(typeof(SelectableTextBlock), new FrameworkPropertyMetadata((object)null));
        }

        public SelectableTextBlock()
        {
            if (EditorType == null || TextContainerProperty == null)
            {
                return;
            }
            object textContainer = TextContainerProperty.GetValue(this);
            object editor = Activator.CreateInstance(EditorType, BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { textContainer, this, false }, null);
            // Read-only: the text can be selected and copied but not edited.
            IsReadOnlyProperty?.SetValue(editor, true);
            TextViewProperty?.SetValue(editor, TextContainerTextViewProperty?.GetValue(textContainer));
        }
    }
}
