/*
 * Starts a fresh game, checks the logon panel, then logs on and checks the main screen, its
 * starting money and the character panel opened from the head badge.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void LogonButtonOpensTheMainScreenWithTheSavesMoney()
    {
        using (var play = new Play())
        {
            Assert.True(Play.At("UI/Canvas/LogonPanel").activeSelf);
            play.Logon();
            Assert.True(Play.At("UI/Canvas/MainPanel").activeSelf);
            // FindPath must find no logon panel at all, not just a hidden one.
            Assert.True(GameObject.FindPath("UI/Canvas/LogonPanel") == null);
            Assert.Equal("200", Play.TextAt("UI/Canvas/MainPanel/bottom/gembg/num"));
            Assert.Equal("0", Play.TextAt("UI/Canvas/MainPanel/bottom/goldbg/num"));
            Assert.True(Play.At("UI/Canvas/AuxExPanel").activeSelf);
            play.Click("UI/Canvas/MainPanel/bottom/headbg");
            Assert.True(Play.At("UI/Canvas/CharacterPanel").activeSelf);
        }
    }
}
