/*
 * Checks that Translation.GetString reads a text stored for a client, vertical and language, and
 * otherwise returns the given default.
 */
using PI.TranslationLayer;
using Xunit;

namespace TaskManager.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void StoredTextIsReadForItsClientVerticalAndLanguage()
        {
            // Deleting first keeps this key to exactly the two rows inserted below, even when the
            // test runs again.
            Db.Query("delete from PI_Translation where ResourceKey = 'lbl_TranslationTest'");
            Db.Query("insert into PI_Translation values (7, 8, 9, 'lbl_TranslationTest', 'Olá'), (0, 0, 0, 'lbl_TranslationTest', 'Hello')");

            Assert.Equal("Olá", Translation.GetString(7, 8, 9, "lbl_TranslationTest", "default"));
            Assert.Equal("Hello", Translation.GetString("lbl_TranslationTest", "default"));
            // No row exists for language 2, and the 0,0,0 row is not used in its place, so the
            // default comes back.
            Assert.Equal("default", Translation.GetString(7, 8, 2, "lbl_TranslationTest", "default"));
        }
    }
}
