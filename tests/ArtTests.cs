using Xunit;

namespace GasyCity.Tests
{
    public class ArtTests
    {
        [Fact]
        public void PointFxKeepsItsCoordinates()
        {
            var p = new PointFx(3.5f, 4f);
            Assert.Equal(3.5f, p.X);
        }
    }
}
