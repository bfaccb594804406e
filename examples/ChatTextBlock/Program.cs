/*
 * The chat bubble control's example: a bubble for one chat line with its arrow at the top left, as a
 * page would make it, and the value of each of its properties.
 *
 *     dotnet run --project examples/ChatTextBlock
 */
using System;
using System.Reflection;
using System.Windows;
using ChatTextBlockControl;

public static class Program
{
    public static void Main()
    {
        ChatTextBlock bubble = new ChatTextBlock();
        bubble.Content = "Evening all -smile-";
        bubble.TimestampText = "18 Dec 26 - 21:05:00";
        bubble.TopLeftArrowVisibility = Visibility.Visible;

        foreach (PropertyInfo property in typeof(ChatTextBlock).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            object value = property.GetValue(bubble);
            Console.WriteLine(property.Name + ": " + (value ?? "(none)"));
        }
    }
}
