/*
 * Declares access to the account email, the access token and the ID token, plus a rationale
 * setter.
 */
using System;


namespace GooglePlayGames {
    internal interface TokenClient {
        string GetEmail();

        void GetEmail(Action<GooglePlayGames.BasicApi.CommonStatusCodes, string> callback);

        string GetAccessToken();

        void GetIdToken(string serverClientId, Action<string> idTokenCallback);

        void SetRationale(string rationale);
    }
}
