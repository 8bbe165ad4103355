using System;
using System.Windows;
using System.Windows.Controls;

namespace IssueRecorder {
    public enum MessageWindowButton { Ok, YesNo }

    public enum MessageWindowImage { Question, Warning }

    /// <summary>
    /// A message with Ok, or Yes and No; ShowDialog gives true for Ok and Yes.
    /// </summary>
    public class MessageWindow : Window {
        public MessageWindow(String message, MessageWindowButton buttons, MessageWindowImage image) {
            Title = image == MessageWindowImage.Question ? "Question" : "Warning";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Style = (Style)FindResource(typeof(Window));
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = (image == MessageWindowImage.Question ? "? " : "! ") + message, MaxWidth = 400, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 10) });
            var row = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            if (buttons == MessageWindowButton.YesNo) {
                row.Children.Add(Button("Yes", true));
                row.Children.Add(Button("No", false));
            } else {
                row.Children.Add(Button("Ok", true));
            }
            panel.Children.Add(row);
            Content = panel;
        }

        private Button Button(String text, bool result) {
            var button = new Button { Content = text, Width = 80, Margin = new Thickness(5, 0, 0, 0), IsDefault = result, IsCancel = !result };
            button.Click += (s, e) => DialogResult = result;
            return button;
        }
    }
}
