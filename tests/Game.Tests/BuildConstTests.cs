using Xunit;

public class BuildConstTests
{
    // The server paths and the ad code come from the build's setting: a development build.
    [Fact]
    public void DevelopmentBuildUsesDevelopmentPathsAndKeepsTransferCode()
    {
        Assert.Equal(BuildConst.ENV.DEVELOPMENT, BuildConst.APP_ENV);
        Assert.True(BuildConst.APP_DEBUG);
        Assert.Equal("/dev", BuildConst.env_path);
        Assert.Equal("sample", BuildConst.ZENSATRAAD_CODE);
        // Boot clears the transfer code on builds below version 3.
        Assert.True(BuildConst.APP_VERSION >= 3);
    }
}
