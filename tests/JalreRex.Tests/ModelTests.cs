using JalreRex.Model;
using Newtonsoft.Json;
using Xunit;

namespace JalreRex.Tests
{
	public class ModelTests
	{
		[Fact]
		public void TokenErrorBindsToLowerCaseNames()
		{
			var error = JsonConvert.DeserializeObject<HttpClientErrorResponse>("{\"error\":\"invalid_grant\",\"error_description\":\"The user name or password is incorrect.\"}");
			Assert.Equal("invalid_grant", error.error);
			Assert.Equal("The user name or password is incorrect.", error.error_description);
		}

		[Fact]
		public void ProjectsTemplateStartsWithProjectAndTemplate()
		{
			var pt = JsonConvert.DeserializeObject<ProjectsTemplate>("{\"Id\":3}");
			Assert.NotNull(pt.Project);
			Assert.NotNull(pt.Template.ProjectsTemplates);
		}
	}
}
