// Stand-in for the Plugin.StoreReview package (the app store): reports the review page it was asked
// to open on the device's output.
using System;

namespace Plugin.StoreReview
{
    public interface IStoreReview
    {
        void OpenStoreReviewPage(string appId);
    }

    public static class CrossStoreReview
    {
        public static IStoreReview Current { get; } = new StoreReview();

        class StoreReview : IStoreReview
        {
            public void OpenStoreReviewPage(string appId) => Console.WriteLine($"[store] review page of {appId}");
        }
    }
}
