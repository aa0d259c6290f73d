using System;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;
using Xunit;

namespace Garveno.Tests.Library
{
    public class ApiResultTests
    {
        private class CodeFormater : ApiResultErrorFormater
        {
            private readonly string code;
            public CodeFormater(string code) => this.code = code;
            public override bool IsSupport(string errorCode) => errorCode == this.code;
            public override string Format(ApiResult apiResult, Language language) => this.code + ":" + language.GetText(apiResult.ErrorMessage);
            public override Task<string> FormatAsync(ApiResult apiResult, Language language) => Task.FromResult("async " + this.Format(apiResult, language));
        }

        [Fact]
        public void ThrowIfErrorBuildsTranslatedMessages()
        {
            var old = Lang.Current;
            Lang.Current = new Language { Words = { new LanguageWord { Name = "Invalid Id.", Text = "Bad id" } } };
            try
            {
                ApiResult.Success.ThrowIfError();
                Assert.Equal("Bad id" + Environment.NewLine, Assert.Throws<ApiException>(() => ApiResult.InvalidId().ThrowIfError()).Message);
                Assert.Equal("Name-Invalid Value.", Assert.Throws<ApiException>(() => ApiResult.InvalidValue("Name").ThrowIfError()).Message);
                var two = ApiResult.ModelErrors(new[] { new MemberError("A", "x"), new MemberError("B", "Invalid Id.") });
                Assert.Equal("1. A-x" + Environment.NewLine + "2. B-Bad id" + Environment.NewLine,
                    Assert.Throws<ApiException>(() => two.ThrowIfError()).Message);
                Assert.Equal("1. [A]" + Environment.NewLine + "2. [B]" + Environment.NewLine,
                    Assert.Throws<ApiException>(() => two.ThrowIfError(e => "[" + e.Key + "]")).Message);
            }
            finally
            {
                Lang.Current = old;
            }
        }

        [Fact]
        public async Task FirstFormaterSupportingTheCodeIsUsed()
        {
            ApiResult.ErrorFormaters.Add(new CodeFormater("Other"));
            ApiResult.ErrorFormaters.Add(new CodeFormater("InvalidOperationException"));
            try
            {
                var result = ApiResult.Exception(new InvalidOperationException("boom"));
                var ex = Assert.Throws<ApiException>(() => result.ThrowIfError());
                Assert.Equal(("InvalidOperationException:boom", "InvalidOperationException", result), (ex.Message, ex.ErrorCode, ex.Result));
                Assert.Equal("async InvalidOperationException:boom", (await Assert.ThrowsAsync<ApiException>(() => result.ThrowIfErrorAsync())).Message);
                // a code without a formater falls back to the message
                var plain = new ApiResult(false, "Plain") { ErrorCode = "Unknown" };
                Assert.Equal("Plain" + Environment.NewLine, Assert.Throws<ApiException>(() => plain.ThrowIfError()).Message);
            }
            finally
            {
                ApiResult.ErrorFormaters.Clear();
            }
        }
    }
}
