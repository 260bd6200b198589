using Xunit;
using static geo.Tests.GameRun;

namespace geo.Tests
{
    /// <summary>Job 24, languages.</summary>
    public class LanguageTests
    {
        [Fact]
        public void JapaneseShowsOnEveryScreen()
        {
            string output = new GameRun().Play(GameRun.ToMainMenu + Press("DPadUp", 10) + Press("DPadUp", 10) + Press("DPadUp", 10)
                + Press("A", 120) + Press("B", 60) + Press("DPadUp", 10) + Press("DPadUp", 10) + Press("DPadUp", 10) + Press("DPadUp", 10)
                + Press("A", 120) + Press("A", 300) + Press("Start", 60) + Press("Back", 60), "ja-JP").Output;

            foreach (string text in new[] { "チャレンジ  [255,0,0]", "ゲーム情報 / Globe Clicker", "テスティングとフィードバック",
                "レベル 1", "首都 | 昼 | あり", "場所 ", "ポーズ", "ゲームを終了しますか？" })
                Assert.Contains(text, output);
            foreach (string text in new[] { "Challenge", "About", "Testing", "Level", "Capitals", "Location", "Pause", "Do you" })
                Assert.DoesNotContain(text, output);
        }

        [Fact]
        public void TheLanguageFollowsTheCulture()
        {
            // The loading line of the first second shows the language chosen. Each start is a
            // process of its own: a warm test process may finish loading before the first frame.
            foreach (string[] c in new[] { new[] { "de_DE", "LÄDT " }, new[] { "ja_JP", "読み込み中 " }, new[] { "fr_CA", "CHARGEMENT " },
                new[] { "es_MX", "CARGANDO " }, new[] { "it_IT", "LOADING " } })
                Assert.Contains(c[1], new GameRun().PlayProcess("wait 60\n", null, c[0] + ".UTF-8").Output);
        }
    }
}
