using System.Web.Mvc;
using RelatorioIntegracao.Controllers;
using Xunit;

namespace RelatorioIntegracao.Tests
{
    public class ErrorControllerTests
    {
        [Fact]
        public void ErrorAnswersWithItsOwnViews()
        {
            var controller = new ErrorController();

            Assert.IsType<ViewResult>(controller.Index());
            Assert.IsType<ViewResult>(controller._404());
        }
    }
}
