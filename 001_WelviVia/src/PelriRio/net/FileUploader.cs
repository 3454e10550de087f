using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PelriRio.net
{
    class FileUploader
    {
        public int UploadFile(string url, string fileNamePath, string saveName, ProgressBar progressBar)
        {
            int state = 0;

            //读写方式为以打开的方式读写文件
            var fileStream = new FileStream(fileNamePath, FileMode.Open, FileAccess.Read);
            var binaryReader = new BinaryReader(fileStream);
            //数据边界符
            string boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            //结束边界符
            var endBoundary = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            //получаем заголовок файла части
            var sb = new System.Text.StringBuilder();
            sb.Append("--");
            sb.Append(boundary);
            sb.Append("\r\n");
            sb.Append("Content-Disposition: form-data; name=\"");
            sb.Append("file");
            sb.Append("\"; filename=\"");
            sb.Append(saveName);
            sb.Append("\";");
            sb.Append("\r\n");
            sb.Append("Content-Type: ");
            sb.Append("application/octet-stream");
            sb.Append("\r\n");
            sb.Append("\r\n");
            string paramHeader = sb.ToString();
            var paramHeaderBytes = Encoding.UTF8.GetBytes(paramHeader);

            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
            //POST方式
            request.Method = "POST";
            //Файл кэш для предотвращения оперативной памяти упирается в операционную память
            request.AllowWriteStreamBuffering = false;
            //Установите тайм-аут на 5 минут
            request.Timeout = 300000;
            //长度、类型
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            long length = fileStream.Length + paramHeaderBytes.Length + endBoundary.Length;
            long fileLength = fileStream.Length;
            request.ContentLength = length;

            try
            {
                if (progressBar != null)
                {
                    progressBar.Maximum = Int32.MaxValue;
                    progressBar.Minimum = 0;
                    progressBar.Value = 0;
                }

                //每次上传4k
                int bufferLength = 4096;
                byte[] buffer = new byte[bufferLength];

                //已上传的字节数
                long offset = 0;
                //开始上传时间
                DateTime startTime = DateTime.Now;
                int size = binaryReader.Read(buffer, 0, bufferLength);
                Stream postStream = request.GetRequestStream();

                //Отправка параметров файла
                postStream.Write(paramHeaderBytes, 0, paramHeaderBytes.Length);
                //Начало загрузки
                while (size > 0)
                {
                    postStream.Write(buffer, 0, size);
                    offset += size;
                    if (progressBar != null)
                    {
                        progressBar.Value = (int)(offset * (Int32.MaxValue / length));
                        TimeSpan span = DateTime.Now - startTime;
                        double second = span.TotalSeconds;
                    }
                    System.Windows.Forms.Application.DoEvents();
                    size = binaryReader.Read(buffer, 0, bufferLength);
                }
                //Конечные параметры файла записи
                postStream.Write(endBoundary, 0, endBoundary.Length);
                //Закройте поток
                postStream.Close();

                //Получите ответ
                Stream instream = request.GetResponse().GetResponseStream();
                StreamReader sr = new StreamReader(instream);
                //Начальная строка ответа, потсервер эхо
                string stringValue = sr.ReadLine();
                //Закройте поток
                instream.Close();
                sr.Close();
                if (stringValue == "Success")
                {
                    state = 1;
                }
                else if (stringValue == "Error")
                {
                    state = 0;
                }
            }
            catch
            {
                state = 0;
            }
            finally
            {
                fileStream.Close();
                binaryReader.Close();
            }
            return state;
        }

        //Асинхронная загрузка файла
        public async Task<string> UploadFileAsync(string srcPath, string url)
        {
            using (var compressedStream = new MemoryStream())
            {
                // 创建ZIP文件
                using (var zipArchive = new ZipArchive(compressedStream, ZipArchiveMode.Create, true))
                {
                    // 添加文件到ZIP中
                    var entry = zipArchive.CreateEntry(Path.GetFileName(srcPath));
                    using (var entryStream = entry.Open())
                    using (var originalFileStream = File.OpenRead(srcPath))
                    {
                        // 压缩文件
                        await originalFileStream.CopyToAsync(entryStream);
                    }
                }

                // 重置压缩流位置
                compressedStream.Position = 0;

                // 将压缩流转换为Base64字符串
                string base64String = Convert.ToBase64String(compressedStream.ToArray());

                // 发送Base64字符串到服务器
                return await SendBase64ToServerAsync(base64String, url);
            }
        }

        private async Task<string> SendBase64ToServerAsync(string base64String, string url)
        {
            using (HttpClient client = new HttpClient())
            {
                var content = new StringContent("base64Data=" + base64String);
                var response = await client.PostAsync(url, content);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
        }

        // 示例用法
        static async Task TestMain(string[] args)
        {
            var uploader = new FileUploader();
            string response = await uploader.UploadFileAsync("path/to/your/file.txt", "http://yourserver.com/upload");
            Console.WriteLine(response);
        }
    }
}
