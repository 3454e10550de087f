using PelriRio.Bean;
using PelriRio.Utils;
using WelviVia.form.MngUser;
using Xunit;

namespace Tests
{
    public class UsersTests
    {
        [Fact]
        public void LoggedInUserIsReadAgainAtTheNextStart()
        {
            // as WpfLogin keeps the user after /user/login
            var user = new BeanUser();
            user.SetUserID("u1");
            user.SetToken("tok1");
            user.SetUserName("Ann");
            user.SetPhotoUrl("http://127.0.0.1/p.png");
            user.SetRole(99);
            user.SetScore(15);
            user.SetLogin(true);
            user.SaveLocal();

            var app = BRAVATIXApplication.GetInstance();
            app.LoadLastUserInfo();
            Assert.True(app.IsLogin());
            Assert.Equal("u1", app.GetUserID());
            Assert.Equal("tok1", app.GetToken());
            var again = app.GetUserInfo();
            Assert.Equal("Ann", again.GetUserName());
            Assert.Equal("http://127.0.0.1/p.png", again.GetPhotoUrl());
            Assert.Equal(99, again.GetRole());
            Assert.Equal(15, again.GetScore());
            Assert.NotEqual("", again.GetLoginTime());

            // log out (WpfUserStatus): the next start has no user
            app.ClearUser();
            app.LoadLastUserInfo();
            Assert.False(app.IsLogin());
            Assert.Equal("", app.GetToken());
        }

        [Fact]
        public void VerifyCodeIsDrawnAndAnotherCodeDiffers()
        {
            var gen = new GenVerifyCode();
            gen.CreateCode();
            Assert.Matches("^[A-Z0-9]{4}$", gen.Code);
            using (var bmp = gen.CreateValidateImage(gen.Code))
            {
                Assert.True(bmp.Width > 0 && bmp.Height > 0);
            }
            var other = new GenVerifyCode();
            other.CreateCode();
            Assert.NotEqual(gen.Code, other.Code);
        }
    }
}
