using AlvaVel.Common;
using AlvaVel.Helpers;
using Android.Content;
using Xunit;
using Application = Android.App.Application;

namespace AlvaVel.Tests
{
    public class ArticleTests : NewsPageTest
    {
        /// <summary>
        /// Must match the appended author line exactly, spaces inside "font - size" included; {0}
        /// takes the credited name.
        /// </summary>
        const string AuthorLine = "<p><span style='font - size: 7pt; '>Autor: {0}</span></p>";

        [Fact]
        public void ArticleShowsTheCleanedContentWithItsAuthorSharesItsLinkAndHidesTheLicensedButtons()
        {
            OpenNews();
            Assert.True(Device.Pick("RSSViewGrid", 0));
            Device.Idle();

            Assert.Equal("HTMLContentViewActivity", Printed("activity").Last());
            Assert.Equal("contentWebview | <p>Die Renten steigen zum 1. Juli um 3,5 Prozent.</p>" + string.Format(AuthorLine, "Redaktion"), Printed("webview").Last());
            Assert.Equal("0", Stored("LizenzStatus"));
            // With LizenzStatus "0" the licensed buttons cannot be tapped.
            Assert.False(Device.Tap("btnfavoritesArt"));
            Assert.False(Device.Tap("btnPlayArt"));
            Assert.True(Device.Tap("ShareButton"));
            Assert.Equal("chooser Inhalt von EU- Schwerbehinderung teilen mit ... | android.intent.action.SEND | Dieser Artikel mit dem Titel " + Rente
                + " von TelriVio ist interessant. https://www.news-portal.example/index.php/rente/41-rentenerhoehung", Printed("activity").Last());
        }

        [Theory]
        [InlineData(null, "Redaktion / © TelriVio")]
        [InlineData("dpa", "Redaktion / © TelriVio")]
        [InlineData("Maria Muster", "Maria Muster")]
        public void ArticleWithoutLinkCreditsItsAuthorAndWidensJpgPictures(string author, string credited)
        {
            StartApp();
            VariablenPublic.HttpContent = "<p><img src=\"https://img.example/a.jpg\">Text</p>";
            VariablenPublic.ArtHeader = "Eigener Artikel";
            VariablenPublic.ArtAuthor = author;
            // With ArtShare false the share button is hidden, as checked below.
            VariablenPublic.ArtShare = false;
            Device.RunOnMain(() => Application.Context.StartActivity(new Intent(Application.Context, typeof(HTMLContentViewActivity))));
            Device.Idle();

            // Only the jpg picture gains width='300'; the author falls back to the default credit
            // for null and "dpa".
            string page = "contentWebview | <p><img src=\"https://img.example/a.jpg\" width='300'>Text</p>" + string.Format(AuthorLine, credited);
            Assert.Equal(page, Printed("webview").Last());
            Assert.False(Device.Tap("ShareButton"));

            // Opened again on the same content, as when the system recreates it, it shows the same page.
            Device.RunOnMain(() => Application.Context.StartActivity(new Intent(Application.Context, typeof(HTMLContentViewActivity))));
            Device.Idle();
            Assert.Equal(page, Printed("webview").Last());
        }

        [Theory]
        [InlineData("<p>{loadposition werbung}Die Renten steigen.</p>", "<p>Die Renten steigen.</p>", "Die Renten steigen.")]
        [InlineData("{mprestriction ids=\"*\"}<p>Nur für Mitglieder</p>{/mprestriction}", "<p>Nur für Mitglieder</p>", "Nur für Mitglieder")]
        [InlineData("<p>Preis {1} &amp; { frei }</p>", "<p>Preis {1} &amp; { frei }</p>", "Preis {1} & { frei }")]
        [InlineData("<script>var a = {x:1};</script><style>p {color:red}</style><p>A&nbsp;&uuml;ber\n\n  B</p>", "<script>var a = {x:1};</script><style>p {color:red}</style><p>A&nbsp;&uuml;ber\n\n  B</p>", "A über B")]
        [InlineData(null, "", "")]
        public void JoomlaMarkupIsStrippedForTheArticleAndTagsTooForReadingAloud(string html, string article, string spoken)
        {
            // Cases: tags in braces are removed and other braces kept. The spoken text also drops
            // tags and script and style content, decodes entities and collapses whitespace. Null
            // gives "" for both.
            var joomla = new Joomla();

            Assert.Equal(article, joomla.RemoveJoomlaExtensions(html));
            Assert.Equal(spoken, joomla.RemoveJoomlaExtensionsVoice(html));
        }

        [Fact]
        public async Task FavouritesMatchByPartOfTheLabelAndAreDeletedOneExactLabelAtATime()
        {
            var favourites = new DB_OfflineDB();

            Assert.False(await favourites.ArtikelExist(Rente));
            await favourites.SaveToDB(Rente, "https://img.example/rente.png", "<p>Inhalt</p>");
            // Saved twice: the duplicate is kept as a second row, so one delete leaves the label
            // present.
            await favourites.SaveToDB(Rente, "https://img.example/rente.png", "<p>Inhalt</p>");

            Assert.True(await favourites.ArtikelExist("Juli"));
            Assert.False(await favourites.ArtikelExist("Pflege"));
            // Deleting needs the exact label; a part of it removes nothing.
            await favourites.DeleteFromDB("Juli");
            Assert.True(await favourites.ArtikelExist(Rente));
            // Removes one of the two rows only.
            await favourites.DeleteFromDB(Rente);
            Assert.True(await favourites.ArtikelExist(Rente));
            await favourites.DeleteFromDB(Rente);
            Assert.False(await favourites.ArtikelExist(Rente));
        }
    }
}
