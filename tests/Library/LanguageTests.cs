using System.Globalization;
using System.IO;
using System.Text;
using Garveno.Client;
using Xunit;

namespace Garveno.Tests.Library
{
    public class LanguageTests
    {
        [Fact]
        public void LanguageKeptInSettingsIsLoadedAndLookedUp()
        {
            var old = Lang.Current;
            var oldCulture = CultureInfo.CurrentUICulture;
            string oldSetting = Settings.Default.Get(Lang.SettingName);
            try
            {
                Lang.AddXmlString("<language code='en-US' name='English'><word name='Exit'>Exit</word></language>");
                var zh = Lang.LoadXml(new MemoryStream(Encoding.UTF8.GetBytes(
                    "<language code='zh-CHS' name='中文' revision='3'><word name='Exit'>退出</word><word name='Pack {0} products?'>打包 {0} 个产品？</word></language>")));
                Lang.Languages.Add(zh);
                Assert.Null(Lang.LoadXml(new MemoryStream(Encoding.UTF8.GetBytes("<settings/>"))));

                Settings.Default.Set(Lang.SettingName, "zh-chs");
                Lang.Initialize();

                Assert.Same(zh, Lang.Current);
                Assert.Equal(3, Lang.Current.Revision);
                Assert.Equal("退出", Lang.Current.GetText("exit"));
                Assert.Equal("退出...", Lang.Current.GetTextWithEllipsis("Exit"));
                Assert.Equal("打包 4 个产品？", Lang.Current.Format("Pack {0} products?", 4));
                Assert.Equal("Missing word", Lang.Current.GetText("Missing word"));

                // an unknown setting falls back to the language of the user's culture
                Settings.Default.Set(Lang.SettingName, "xx-XX");
                CultureInfo.CurrentUICulture = new CultureInfo("en-GB");
                Lang.Initialize();
                Assert.Equal("en-US", Lang.Current.Code);
            }
            finally
            {
                Lang.Languages.Clear();
                Lang.Current = old;
                CultureInfo.CurrentUICulture = oldCulture;
                Settings.Default.Set(Lang.SettingName, oldSetting);
            }
        }
    }
}
