/*
 * Wraps HttpClient for GET, POST and DELETE calls and returns each outcome as a pair of an
 * HttpErrorKind and the response body or stream, instead of throwing on HTTP or network failures.
 * A single lazily created instance keeps one HttpClient per exact URL string in clientList.
 * getClient reuses that client, or disposes and rebuilds it when the requested timeout differs,
 * and createClient builds each client with the current proxy settings and a User-Agent. Headers,
 * Basic authorization and the Expect-continue flag are written onto that shared client, so they
 * carry into later calls to the same URL. Status codes go through checkResponse and caught
 * exceptions through checkException to pick the error kind.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Android.OS;

namespace NordeRexSharedProject {
    /// <summary>
    /// Http error kind: カテゴリ分けした通信エラー種類
    /// </summary>
    /// <remarks>
    /// ネットワーク接続状況やクライアント、サーバ間の通信できなかった原因ごとに分けたエラー種類に一部未実装の他プロトコルの要素を含んだ項目
    /// が追加されている<br />
    /// それぞれ使用するプロトコル以下の通り<br />
    /// ・ftp : 未対応<br />
    /// ・http : HEK_SUCCESS-HEK_NO_NETWORK, HEK_PROXY_AUTHENTIFICATION, HEK_CONFLICT, HEK_GATEWAY_TIMEOUT<br />
    /// ・https : 未対応<br />
    /// ・imap : 未対応<br />
    /// ・pop : 未対応<br />
    /// ・smtp : 未対応<br />
    /// </remarks>
    public enum HttpErrorKind {
        /// <summary> 成功 </summary>
        HEK_SUCCESS,
        // エラー
        // ネットワーク接続状況
        /// <summary> パケットが届かない </summary>
        HEK_NO_NETWORK,
        /// <summary> タイムアウト </summary>
        HEK_TIMOUT,
        /// <summary> wifi等を使った通信時の認証エラー ※ネットワークに接続する時の認証エラー </summary>
        HEK_WLAN_AUTHENTIFICATION,

        // 接続エラー(プロキシサーバ関連含む)
        /// <summary> プロキシサーバ不正 </summary>
        HEK_INVALID_PROXY_INFO,
        /// <summary> プロキシサーバ認証失敗(プロキシサーバへの認証が必要) </summary>
        HEK_PROXY_AUTHENTIFICATION,
        /// <summary> 接続失敗(プロキシサーバへの接続確認失敗も含む) </summary>
        HEK_CONNECT_FAILED,
        /// <summary> ダウンロードしたファイルの保存に失敗 </summary>
        HEK_FAILED_TO_SAVE_DOWNLOADED_FILE,

        // アプリ内もしくはサーバ内の不具合
        /// <summary> 不正なリクエスト(クライアント側のリクエストのエラー) </summary>
        HEK_BAD_REQUEST,
        /// <summary> サーバ認証失敗(サーバへの認証が必要) </summary>
        HEK_UNAUTHORIZED,
        /// <summary> 認証失敗(認証後に403返却) </summary>
        HEK_FORBIDDEN,
        /// <summary> データなし </summary>
        HEK_NOT_FOUND,
        /// <summary> 他の処理により排他エラー発生 </summary>
        HEK_CONFLICT,
        /// <summary> サーバ内のデータ処理に失敗 </summary>
        HEK_INTERNAL_SERVER,
        /// <summary> ロードバランサが返す内部サーバとの通信タイムアウト </summary>
        HEK_GATEWAY_TIMEOUT,
    }

    /// <summary>
    /// HTTP通信サービスクラス
    /// </summary>
    public class HttpClientService {
        private static HttpClientService      instance;
        /// <summary>
        /// All three values are in seconds; they are passed as the timeout argument, and getClient
        /// compares them with the Timeout of the cached client.
        /// </summary>
        public const int DEFAULT_TIMEOUT       = 20;
        public const int DATA_TRANSFER_TIMEOUT = 40;
        public const int DOWNLOAD_TIMEOUT      = 60;
        
        /// <summary>
        /// マルチスレッド対応クライアント取得
        /// </summary>
        private Dictionary<string, HttpClient> clientList;

        /// <summary>
        /// モックオブジェクト生成用HttpClientHandler
        /// </summary>
        /// <remarks>
        /// HttpClientHandlerUtilForTestを使用する場合のみしか定義されてません。
        /// </remarks>
        private HttpClientHandler mockHandler;
        
        #region public プロパティ

        /// <summary>
        /// HttpClientServiceインスタンスを返す。
        /// １つしかインスタンスを作らない為のプロパティ。
        /// </summary>
        public static HttpClientService Instance {
            get {
                // The instance is created on first access, and the proxy mode is set to none after
                // the constructor runs, so clients built before SetProxyInformation is called go
                // direct.
                if (instance == null) {
                    instance = new HttpClientService();
                    // プロキシ情報初期化
                    instance.proxyInfo.Mode = ProxyMode.PM_NONE;
                }
                return instance;
            }
        }
        #endregion

        // プロキシサーバ情報
        private ProxyInformation proxyInfo = new ProxyInformation();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private HttpClientService() {
            // Keys are the full URL strings passed to the request methods, so the same endpoint
            // with a different query string gets its own client.
            clientList = new Dictionary<string, HttpClient>();
        }

        #region public メソッド

        /// <summary>
        /// 文字列がURLとして成り立っているかを判定。
        /// </summary>
        /// <param name="url">判定する文字列</param>
        /// <returns>URLとして使用可能ならTrue</returns>
        public bool IsCorrectUrl(String url) {
            Uri outUri;
            return Uri.TryCreate(url, UriKind.Absolute, out outUri) && (outUri != null);
        }

        /// <summary>
        /// プロキシサーバ情報を設定
        /// </summary>
        /// <param name="info">プロキシサーバ情報</param>
        public void SetProxyInformation(ProxyInformation info) {
            // Replacing the info alone would only affect clients created later, so every cached
            // client is rebuilt and existing URLs pick up the new proxy settings too.
            proxyInfo = info;
            // HttpClientのプロキシ情報を再設定
            recreateClients();
        }

        /// <summary>
        /// プロキシサーバ情報を設定解除
        /// </summary>
        public void ClearProxyInformation() {
            // A fresh ProxyInformation keeps whatever mode it starts with, and the rebuild applies
            // it to all cached clients.
            proxyInfo = new ProxyInformation();
            // HttpClientのプロキシ情報を再設定
            recreateClients();
        }

        /// <summary>
        /// Streamを取得
        /// </summary>
        /// <param name="url">取得先URL</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>実行結果</returns>
        public async Task<Tuple<HttpErrorKind, Stream>> GetStream(string url, int timeout = DEFAULT_TIMEOUT) {
            // クライアント取得
            var client = getClient(url, timeout);
            
            // レスポンス制御変数
            var error = HttpErrorKind.HEK_SUCCESS;
            Stream ret = null;

            try {
                var result = await client.GetAsync(url);
                // A 417 means the server refused the Expect: 100-continue handshake. The flag is
                // turned off on the cached client, so it stays off for every later request to this
                // URL, and the GET is sent once more. If the retry also fails, checkResponse
                // handles it.
                if(result.StatusCode == HttpStatusCode.ExpectationFailed) {
                    client.DefaultRequestHeaders.ExpectContinue = false;
                    result = await client.GetAsync(url);
                }
                // レスポンスチェック
                error = checkResponse(result);

                // Only a successful status yields a stream; for error statuses ret stays null and
                // the body is not read.
                if(error == HttpErrorKind.HEK_SUCCESS) {
                    // 正常応答ならデータ取得
                    ret = await result.Content.ReadAsStreamAsync();
                }
            } catch(Exception e) {
                // A failure in GetAsync or in reading the stream leaves ret null and records the
                // mapped error kind.
                error = checkException(e);
            }
            return new Tuple<HttpErrorKind, Stream>(error, ret);
        }

        /// <summary>
        /// 文字列取得
        /// </summary>
        /// <param name="url">取得先URL</param>
        /// <param name="headers">付与するヘッダ</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>実行結果</returns>
        public async Task<Tuple<HttpErrorKind, string>> GetString(string url, Dictionary<string, string> headers, int timeout = DEFAULT_TIMEOUT) {
            // クライアント取得
            var client = getClient(url, timeout);
            
            // ヘッダ付与
            if(headers != null) {
                foreach(var item in headers) {
                    // A key already on the cached client is skipped, so a value set by an earlier
                    // call to the same URL wins. For example, calling first with X-Token=a and
                    // later with X-Token=b still sends a. Added headers stay on the client until
                    // it is rebuilt.
                    if(!client.DefaultRequestHeaders.Contains(item.Key)) {
                        client.DefaultRequestHeaders.Add(item.Key, item.Value);
                    }
                }
            }
            // レスポンス制御変数
            var error = HttpErrorKind.HEK_SUCCESS;
            string ret = null;

            try {
                var result = await client.GetAsync(url);
                if(result.StatusCode == HttpStatusCode.ExpectationFailed) {
                    client.DefaultRequestHeaders.ExpectContinue = false;
                    result = await client.GetAsync(url);
                }
                // レスポンスチェック
                error = checkResponse(result);
                // Unlike GetStream, the body is read for error statuses too, so callers get the
                // server's error text along with the error kind; ret stays null only when an
                // exception is caught.
                ret = await result.Content.ReadAsStringAsync();
            } catch(Exception e) {
                error = checkException(e);
            }
            return new Tuple<HttpErrorKind, string>(error, ret);
        }

        /// <summary>
        /// 文字列取得
        /// </summary>
        /// <param name="url">取得先URL</param>
        /// <param name="headers">付与するヘッダ</param>
        /// <param name="user">Basic認証のユーザーID</param>
        /// <param name="pass">Basic認証のパスワード</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>実行結果</returns>
        public async Task<Tuple<HttpErrorKind, string>> GetStringWithAuthorize(string url, Dictionary<string, string> headers, string user, string pass, int timeout = DEFAULT_TIMEOUT) {
            // クライアント取得
            var client = getClient(url, timeout);
            
            // Basic認証
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(Encoding.ASCII.GetBytes(String.Format("{0}:{1}", user, pass))));

            // GetString calls getClient with the same url and timeout, so it receives this same
            // cached client with the Authorization header already set. For example, user "a" and
            // pass "b" become "a:b", sent as "Basic YTpi"; characters outside ASCII turn into '?'.
            // GetString catches its own request exceptions, so the header clearing below also runs
            // after a failed request.
            var result = await GetString(url, headers, timeout);

            // Authorizationヘッダを消去する。
            client.DefaultRequestHeaders.Authorization = null;

            return result;
        }

        /// <summary>
        /// 文字列送信
        /// </summary>
        /// <param name="url">送信先URL</param>
        /// <param name="data">送信文字列</param>
        /// <param name="headers">付与するヘッダ</param>
        /// <param name="user">Basic認証のユーザーID</param>
        /// <param name="pass">Basic認証のパスワード</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>実行結果</returns>
        public async Task<Tuple<HttpErrorKind, string>> PostStringWithAuthorize(string url, string data, Dictionary<string, string> headers, string user, string pass, int timeout = DEFAULT_TIMEOUT) {
            // クライアント取得
            var client = getClient(url, timeout);
            
            // Basic認証
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(Encoding.ASCII.GetBytes(String.Format("{0}:{1}", user, pass))));

            // Same sequence as GetStringWithAuthorize: PostString gets this client through
            // getClient, and the header is removed after it returns so later calls to the URL
            // carry no credentials.
            var result = await PostString(url, data, headers, timeout);

            // Authorizationヘッダを消去する。
            client.DefaultRequestHeaders.Authorization = null;

            return result;
        }

        /// <summary>
        /// 文字列送信
        /// </summary>
        /// <param name="url">送信先URL</param>
        /// <param name="data">送信文字列</param>
        /// <param name="headers">付与するヘッダ</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>実行結果</returns>
        public async Task<Tuple<HttpErrorKind, string>> PostString(string url, string data, Dictionary<string, string> headers, int timeout = DEFAULT_TIMEOUT) {
            // The body starts empty rather than null, so a caught exception yields an error kind
            // with an empty body.
            string  body = "";
            var     client = getClient(url, timeout);
            var     error = HttpErrorKind.HEK_SUCCESS;

            // ヘッダ付与
            if(headers != null) {
                foreach(var item in headers) {
                    if(!client.DefaultRequestHeaders.Contains(item.Key)) {
                        client.DefaultRequestHeaders.Add(item.Key, item.Value);
                    }
                }
            }
            try {
                // 送信データ作成
                var content = new StringContent(data, Encoding.UTF8, "application/json");
                // 送信
                var result = await client.PostAsync(url, content);
                // On a 417 the Expect-continue flag is disabled on the cached client for all later
                // requests, and the POST is repeated once.
                if(result.StatusCode == HttpStatusCode.ExpectationFailed) {
                    client.DefaultRequestHeaders.ExpectContinue = false;
                    // The sent content may be disposed, so the retry sends a new one.
                    result = await client.PostAsync(url, new StringContent(data, Encoding.UTF8, "application/json"));
                }
                // The body is read before the status check, so error responses return their text
                // as well.
                body = await result.Content.ReadAsStringAsync();

                // レスポンスチェック
                error = checkResponse(result);
            } catch (Exception e) {
                error = checkException(e);
            }
            
            return new Tuple<HttpErrorKind, string>(error, body);
        }

        /// <summary>
        /// DELETEメソッド実行
        /// </summary>
        /// <param name="url">削除URL</param>
        /// <param name="headers">付与するヘッダ</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>実行結果</returns>
        public async Task<Tuple<HttpErrorKind, string>> Delete(string url, Dictionary<string, string> headers, int timeout = DEFAULT_TIMEOUT) {
            // The body starts empty, so an exception yields an empty string rather than null.
            string  body = "";
            var     client = getClient(url, timeout);
            var     error = HttpErrorKind.HEK_SUCCESS;

            // ヘッダ付与
            if(headers != null) {
                foreach(var item in headers) {
                    if(!client.DefaultRequestHeaders.Contains(item.Key)) {
                        client.DefaultRequestHeaders.Add(item.Key, item.Value);
                    }
                }
            }
            try {
                // 送信
                var result = await client.DeleteAsync(url);
                // On a 417, Expect-continue is switched off on the cached client and the DELETE is
                // sent once more.
                if(result.StatusCode == HttpStatusCode.ExpectationFailed) {
                    client.DefaultRequestHeaders.ExpectContinue = false;
                    result = await client.DeleteAsync(url);
                }
                body = await result.Content.ReadAsStringAsync();

                // レスポンスチェック
                error = checkResponse(result);
            } catch (Exception e) {
                error = checkException(e);
            }
            
            return new Tuple<HttpErrorKind, string>(error, body);
        }

        /// <summary>
        /// 文字列削除
        /// </summary>
        /// <param name="url">送信先URL</param>
        /// <param name="headers">付与するヘッダ</param>
        /// <param name="user">Basic認証のユーザーID</param>
        /// <param name="pass">Basic認証のパスワード</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>実行結果</returns>
        public async Task<Tuple<HttpErrorKind, string>> DeleteWithAuthorize(string url, Dictionary<string, string> headers, string user, string pass, int timeout = DEFAULT_TIMEOUT) {
            // クライアント取得
            var client = getClient(url, timeout);
            
            // Basic認証
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(Encoding.ASCII.GetBytes(String.Format("{0}:{1}", user, pass))));

            // Delete reuses this client through getClient, and the Authorization header is removed
            // afterwards so it does not leak into later calls.
            var result = await Delete(url, headers, timeout);

            // Authorizationヘッダを消去する。
            client.DefaultRequestHeaders.Authorization = null;

            return result;
        }

        #endregion

        #region private メソッド

        ///<summary>User-Agentを作る。
        ///</summary>
        ///<remarks>HTTP Apiのガイドラインに沿ったUser-Agentを作る
        ///</remarks>
        ///<returns>作成されたUser-Agent</returns>
        private string makeUserAgent() {
            // The app version string becomes the part after the slash in the User-Agent.
            string ret = CommonUtils.GetAppVersionString();
            string os = "iOS";
            string deviceModel = Build.Model;

            string build = Build.VERSION.SdkInt.ToString();

            // This replaces the initial value of os with the Android SDK level and the device
            // model.
            os = "Android " + build + " " + deviceModel;

            // The result has the form token/version (Android sdk model), with a fixed product
            // token in front.
            return String.Format("{0}/{1} ({2})", "ExampleCo", ret, os);
        }

        /// <summary>
        /// クライアントを取得。
        /// </summary>
        /// <param name="url">実行するURL</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>Httpクライアント</returns>
        private HttpClient getClient(String url, int timeout) {
            HttpClient client;

            // Lookup is by the exact URL string. The timeout check compares whole seconds: a
            // client cached with 20 and a call passing 40 causes the old client to be disposed and
            // a new one built. The new client loses any headers or ExpectContinue setting stored
            // on the old one.
            if(!clientList.TryGetValue(url, out client)) {
                // 初回時は新規作成
                client = createClient(url, timeout);
            } else if(client.Timeout != TimeSpan.FromSeconds(timeout)) {
                // リクエスト時とレスポンス監視タイムアウト時間が違っている場合はクライアントを再生成する
                clientList.Remove(url);
                // The entry is removed first because createClient adds it with Dictionary.Add,
                // which throws on a duplicate key. Disposing the client also disposes its handler
                // unless that handler is the test handler.
                client.Dispose();
                client = createClient(url, timeout);
            }
            return client;
        }

        /// <summary>
        /// Httpクライアント作成。
        /// </summary>
        /// <param name="url">実行するURL</param>
        /// <param name="timeout">タイムアウト(秒数)</param>
        /// <returns>Httpクライアント</returns>
        private HttpClient createClient(String url, TimeSpan timeout) {
            HttpClient client = null;

                // The request is never sent; it only supplies the platform's default proxy for the
                // handler settings below.
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                HttpClientHandler handler = new HttpClientHandler();

                // When a test handler is set, every new client shares that single handler instead
                // of a fresh one, and disposing a client leaves it open.
                if (mockHandler != null) {
                    handler = mockHandler;
                }

                // Automatic mode uses that default proxy together with the process's default
                // network credentials.
                if (proxyInfo.Mode == ProxyMode.PM_AUTO) {
                    handler.UseDefaultCredentials = true;
                    handler.Proxy = request.Proxy;
                    request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    handler.UseProxy = true;

                } else if (proxyInfo.Mode == ProxyMode.PM_NONE) {
                    // No-proxy mode clears the credentials and the proxy, then turns off proxy use
                    // on the handler. Any other mode leaves the handler's own proxy defaults
                    // unchanged.
                    request.Proxy.Credentials = null;
                    request.Proxy = null;
                    handler.Proxy = request.Proxy;
                    handler.UseDefaultCredentials = false;
                    handler.UseProxy = false;
                }
                // The second argument makes the client dispose its handler only when it owns a
                // fresh one, so the shared test handler stays open.
                client = new HttpClient(handler, handler != mockHandler);

            client.Timeout = timeout;
            // Android用ヘッダ追加
            client.DefaultRequestHeaders.Add("User-Agent", makeUserAgent());

            // The client is registered under its URL; every caller removes any old entry first,
            // since Add throws on a duplicate key.
            clientList.Add(url, client);

            return client;
        }
        /// <summary>
        /// getClient uses this overload, which takes seconds; recreateClients calls the TimeSpan
        /// form to keep each client's exact Timeout.
        /// </summary>
        private HttpClient createClient(String url, int timeout) {
            return createClient(url, TimeSpan.FromSeconds(timeout));
        }

        /// <summary>
        /// 既にHttpClientが生成されている場合に再生成を行う。
        /// </summary>
        private void recreateClients() {
            if (clientList.Count > 0) {
                // The keys are copied first because the loop removes and re-adds entries, which
                // would break an enumerator over the live dictionary.
                var key_list = new List<string>(clientList.Keys);

                foreach (var item in key_list) {
                    HttpClient client;

                    if(clientList.TryGetValue(item, out client)) {
                        clientList.Remove(item);
                        // The replacement is built with the old client's timeout and the old
                        // client is disposed afterwards. Headers set by earlier calls are not
                        // carried over; only the User-Agent is set again.
                        createClient(item, client.Timeout);
                        client.Dispose();
                    } else {
                        createClient(item, DEFAULT_TIMEOUT);
                    }
                }
            }
        }

        /// <summary>
        /// レスポンスからエラー種類を取得する。
        /// </summary>
        /// <param name="response">レスポンス</param>
        /// <returns>エラー種類</returns>
        private HttpErrorKind checkResponse(HttpResponseMessage response) {
            var result = HttpErrorKind.HEK_SUCCESS;
            // IsSuccessStatusCode is true for 200 through 299, so any of those returns
            // HEK_SUCCESS. A code not listed below, for example 503 or a 417 that remains after
            // the retry, falls to HEK_CONNECT_FAILED.
            if(!response.IsSuccessStatusCode) {
                switch(response.StatusCode) {
                case HttpStatusCode.BadRequest:             // 400
                    result = HttpErrorKind.HEK_BAD_REQUEST;
                    break;
                case HttpStatusCode.Unauthorized:           // 401
                    result = HttpErrorKind.HEK_UNAUTHORIZED;
                    break;
                case HttpStatusCode.Forbidden:              // 403
                    result = HttpErrorKind.HEK_FORBIDDEN;
                    break;
                case HttpStatusCode.NotFound:               // 404
                    result = HttpErrorKind.HEK_NOT_FOUND;
                    break;
                case HttpStatusCode.ProxyAuthenticationRequired:    // 407
                    result = HttpErrorKind.HEK_PROXY_AUTHENTIFICATION;
                    break;
                case HttpStatusCode.Conflict:               // 409
                    result = HttpErrorKind.HEK_CONFLICT;
                    break;
                case HttpStatusCode.InternalServerError:    // 500
                    result = HttpErrorKind.HEK_INTERNAL_SERVER;
                    break;
                case HttpStatusCode.GatewayTimeout:         // 504
                    result = HttpErrorKind.HEK_GATEWAY_TIMEOUT;
                    break;

                // 実装対象外
                case HttpStatusCode.PaymentRequired:        // 402
                case HttpStatusCode.MethodNotAllowed:       // 405
                case HttpStatusCode.NotAcceptable:          // 406
                case HttpStatusCode.RequestTimeout:         // 408
                default:
                    result = HttpErrorKind.HEK_CONNECT_FAILED;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 例外からエラー種類を取得する。
        /// </summary>
        /// <param name="e">例外</param>
        /// <returns>エラー種類</returns>
        private HttpErrorKind checkException(Exception e) {
            WebException we = null;
            // Exception types are compared exactly rather than with is, so a subclass of one of
            // these exceptions falls through to HEK_CONNECT_FAILED.
            if(e.GetType() == typeof(WebException)) {
                we = (WebException)e;
            } else if(e.GetType() == typeof(HttpRequestException)) {
                HttpRequestException re = (HttpRequestException)e;
                // Only the inner exception is examined; an HttpRequestException with no inner
                // exception, or with an inner of another type, ends as HEK_CONNECT_FAILED.
                if(re.InnerException != null) {
                    if(re.InnerException.GetType() == typeof(WebException)) {
                        we = (WebException)re.InnerException;
                    } else if(re.InnerException.GetType() == typeof(IOException)) {
                        return HttpErrorKind.HEK_CONNECT_FAILED;
                    }
                }
            } else if(e.GetType() == typeof(TaskCanceledException)) {
                // No cancellation token is passed to the requests, so a TaskCanceledException here
                // comes from the client's Timeout expiring.
                return HttpErrorKind.HEK_TIMOUT;
            }
            if(we != null) {
                // DNS, connect and secure channel failures are all reported as no network.
                if(we.Status == WebExceptionStatus.NameResolutionFailure ||
                    we.Status == WebExceptionStatus.ConnectFailure   ||
                    we.Status == WebExceptionStatus.SecureChannelFailure
                ) {
                    return HttpErrorKind.HEK_NO_NETWORK;
                }
                if(we.Status == WebExceptionStatus.Timeout) {
                    return HttpErrorKind.HEK_TIMOUT;
                }
                // A proxy host that cannot be resolved is reported with the proxy authentication
                // kind, the same as a 407.
                if(we.Status == WebExceptionStatus.ProxyNameResolutionFailure) {
                    return HttpErrorKind.HEK_PROXY_AUTHENTIFICATION;
                }
                if(we.Status == WebExceptionStatus.ProtocolError) {
                    // Inside a protocol error only a 407 gets its own kind; any other status ends
                    // as HEK_CONNECT_FAILED.
                    var res = (HttpWebResponse)we.Response;
                    if(res.StatusCode == HttpStatusCode.ProxyAuthenticationRequired) {
                        return HttpErrorKind.HEK_PROXY_AUTHENTIFICATION;
                    }
                }
            }
            // それ以外はIO例外として扱う
            return HttpErrorKind.HEK_CONNECT_FAILED;
        }

        #endregion

        /// <summary>
        /// モックオブジェクト生成用HttpClientHandlerをセットする。
        /// </summary>
        /// <remarks>
        /// HttpClientHandlerUtilForTestから呼び出す場合のみ有効
        /// </remarks>
        public void SetMockHttpClientHandler(HttpClientHandler handler) {
            // Frame 1 is the caller of this method. The handler is stored only when the caller's
            // type name matches exactly; otherwise the call is ignored without an error. Clients
            // already cached keep their handlers, so the mock reaches only URLs whose clients are
            // created after this call.
            System.Diagnostics.StackFrame frame = new System.Diagnostics.StackFrame(1);
            string name = frame.GetMethod().ReflectedType.Name;
            if(name.Equals("HttpClientHandlerUtilForTest")) {
                mockHandler = handler;
            }
        }

        /// <summary>
        /// モックオブジェクト生成用HttpClientHandlerをクリアする。
        /// </summary>
        public void ClearMockHttpClientHandler() {
            mockHandler = null;
            // Clients created while the mock was active are disposed and dropped, so the next call
            // to each URL builds a new client with a real handler.
            foreach (var client in clientList.Values) {
                client.Dispose();
            }
            clientList.Clear();
        }
    }
}
