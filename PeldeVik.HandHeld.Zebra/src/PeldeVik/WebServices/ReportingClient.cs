/*
 * Downloads an SSCC shipment label from the server's reporting route. ReportingClient sends a GET
 * request with the tag and company ids. On success it copies the whole body into memory and
 * returns it in a FileResponse. On failure it throws with the server's text.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.Web;
using Microsoft.Extensions.Logging;

namespace PeldeVik.WebServices
{
    public interface IReportingClient
    {
        /// <returns>The label as a PDF file</returns>
        Task<FileResponse> DownloadSSCCShipmentLabelAsync(Guid hybridTagId, Guid companyId, CancellationToken cancellationToken = default);
    }

    /// <summary>A downloaded file: its content stream, which the reader disposes.</summary>
    public class FileResponse : IDisposable
    {
        /// <summary>
        /// The status code is kept as a plain int.
        /// </summary>
        public FileResponse(int statusCode, Stream stream)
        {
            StatusCode = statusCode;
            Stream = stream;
        }

        public int StatusCode { get; }
        public Stream Stream { get; }

        /// <summary>
        /// Disposes only the stream, which for a download is an in-memory copy.
        /// </summary>
        public void Dispose() => Stream.Dispose();
    }

    /// <summary>The report routes of PeldeVik.WebServices (api/Reporting/...).</summary>
    public class ReportingClient : WebApiBase, IReportingClient
    {
        public ReportingClient(IWebApiConfiguration config, ILoggerFactory loggerFactory = null) : base(config, loggerFactory) { }

        public async Task<FileResponse> DownloadSSCCShipmentLabelAsync(Guid hybridTagId, Guid companyId, CancellationToken cancellationToken = default)
        {
            var client = await CreateHttpClientAsync(cancellationToken);
            var request = await CreateHttpRequestMessageAsync(cancellationToken);
            request.Method = HttpMethod.Get;
            // Both Guids are written in their hyphenated form. A BaseUrl with a trailing slash is
            // trimmed, so only one slash precedes "api".
            request.RequestUri = new Uri($"{BaseUrl.TrimEnd('/')}/api/Reporting/SSCCShipmentLabel?hybridTagId={hybridTagId}&companyId={companyId}");
            var response = await client.SendAsync(request, cancellationToken);
            // On failure the text is read before the response is disposed, so the exception can
            // carry it.
            if (!response.IsSuccessStatusCode)
            {
                var responseText = await response.Content.ReadAsStringAsync();
                response.Dispose();
                throw new Exception(responseText);
            }
            // The whole body is read into a byte array, so the returned stream does not depend on
            // the response or the connection.
            return new FileResponse((int)response.StatusCode, new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
        }
    }
}
