/*
 * Sends HTTP requests through one shared instance that is created on first use. post sends a JSON
 * body and expects a reply whose data object holds a url string, which it passes to the GameBox
 * callback. get only prints the reply body. Both methods are async void, so callers can't await
 * them, and every failure is caught and printed rather than reaching the caller.
 */
using MinGame.core.gbox;
using Newtonsoft.Json.Linq;
using System;
using System.CodeDom;
using System.Net.Http;
using System.Text;

namespace MinGame.core.net
{
    class NetTool
    {
        static public NetTool instance;

        /// <summary>
        /// Creates the instance on the first call and returns that same one on later calls.
        /// </summary>
        static  public NetTool getInstance()
        {
            if (instance == null) {

                instance = new NetTool();
            }
            return instance;
        }

        public void test()
        {
            System.Console.WriteLine("NetTool test");

        }

        public async void post(string url, string data, GameBox.CallbackDelegate callback)
        {
            // Each call makes its own HttpClient, which is disposed once the request and parsing
            // are done.
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // 创建要发送的数据
                    var jsonContent = new StringContent(data, Encoding.UTF8, "application/json");

                    // 发送 POST 请求
                    HttpResponseMessage response = await client.PostAsync(url, jsonContent);

                    // 确保请求成功
                    response.EnsureSuccessStatusCode();

                    // 读取响应内容
                    string responseBody = await response.Content.ReadAsStringAsync();
                    System.Console.WriteLine(responseBody);

                    //解析json 结果
                    var jsonResponse = JObject.Parse(responseBody);
                    // Expects a reply shaped like {"data":{"url":"..."}}. The callback runs only
                    // after the status check and this parsing succeed.
                    var rst = jsonResponse.GetValue("data");
                    JObject rstValue = rst.Value<JObject>();
                    string aiUrl = rstValue.GetValue("url").Value<string>();
                    Console.WriteLine(aiUrl);

                    callback(aiUrl);




                }
                catch (Exception e)
                {
                    // Status, network and parse errors all end here, so the caller gets no
                    // callback and no sign of the failure.
                    System.Console.WriteLine($"请求错误: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Takes a callback but never calls it. The reply is only printed.
        /// </summary>
        public async void get(string url, GameBox.CallbackDelegate callback)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    // 发送 GET 请求
                    HttpResponseMessage response = await client.GetAsync(url);

                    // 确保请求成功
                    response.EnsureSuccessStatusCode();

                    // 读取响应内容
                    string responseBody = await response.Content.ReadAsStringAsync();
                    System.Console.WriteLine(responseBody);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine($"请求错误: {e.Message}");
                }
            }
        }
    }
}
