/*
 * Checks that a newly built ChatTextBlock, before any of its properties is set, reports Collapsed
 * for each of its four arrow visibilities: top left, top right, bottom left and bottom right.
 */
using System.Windows;
using ChatTextBlockControl;
using Xunit;

namespace DALTATO.Tests
{
    public class ChatTextBlockTests
    {
        [Fact]
        public void ANewBubbleHasAllFourArrowsCollapsed()
        {
            ChatTextBlock bubble = new ChatTextBlock();

            Assert.Equal(Visibility.Collapsed, bubble.TopLeftArrowVisibility);
            Assert.Equal(Visibility.Collapsed, bubble.TopRightArrowVisibility);
            Assert.Equal(Visibility.Collapsed, bubble.BottomLeftArrowVisibility);
            Assert.Equal(Visibility.Collapsed, bubble.BottomRightArrowVisibility);
        }
    }
}
