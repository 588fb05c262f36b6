/*
 * Pins Result's success and failure contract and how PageRequest.Parse defaults and caps its
 * input.
 */
using LanreRen.BuildingBlocks;

namespace LanreRen.Tests.BuildingBlocks;

public class ResultAndPagingTests
{
    [Fact]
    public void A_failed_result_carries_its_error_and_has_no_value()
    {
        // Reading Value of a failed result throws InvalidOperationException, and a successful one
        // has a null Error.
        var failed = Result.Fail<int>("VALIDATION", "Quantity must be positive.");

        Assert.False(failed.IsSuccess);
        Assert.Equal(new Error("VALIDATION", "Quantity must be positive."), failed.Error);
        Assert.Throws<InvalidOperationException>(() => failed.Value);
        Assert.Null(Result.Ok(5).Error);
        Assert.Equal(5, Result.Ok(5).Value);
    }

    /// <summary>
    /// Null or non-positive values fall back to page 1 and size 50, and sizes are capped at 200.
    /// Skip is (Page − 1) × PageSize: page 3 of 50 gives 100, page 2 of the capped 200 gives 200.
    /// </summary>
    [Theory]
    [InlineData(null, null, 1, 50, 0)]
    [InlineData(0, -3, 1, 50, 0)]
    [InlineData(3, 50, 3, 50, 100)]
    [InlineData(2, 500, 2, 200, 200)]
    public void PageRequest_parse_defaults_bad_values_and_caps_the_size(int? page, int? size, int expectedPage, int expectedSize, int expectedSkip)
    {
        var request = PageRequest.Parse(page, size);

        Assert.Equal(expectedPage, request.Page);
        Assert.Equal(expectedSize, request.PageSize);
        Assert.Equal(expectedSkip, request.Skip);
    }
}
