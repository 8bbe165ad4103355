using System;
using Xunit;

namespace IXRENOR.EVBETIX.Tests
{
    [Collection("Framework")]
    public class FrameworkStartTest
    {
        private readonly FrameworkFixture m_Framework;

        public FrameworkStartTest(FrameworkFixture framework) { m_Framework = framework; }

        /// <summary>
        /// The start as the launcher runs it: the framework's tables are created in a new company
        /// database and its menus are added to the client.
        /// </summary>
        [Fact]
        public void Start_CreatesTablesAndMenus()
        {
            Assert.Equal(3, Convert.ToInt32(m_Framework.Scalar("SELECT COUNT(*) FROM OUTB WHERE TableName IN ('B1FCONFIG', 'B1FPLUGIN', 'B1FTRANS')")));
            Assert.True(m_Framework.Application.Menus.Item("43520").SubMenus.Exists("B1Framework"));
            Assert.True(m_Framework.Application.Menus.Exists("E999_5"));
        }
    }
}
