using System.Text.Json;
using System.Text.Json.Serialization;
using GarreNia.Cli.Models;

namespace GarreNia.Cli;

[JsonSourceGenerationOptions(JsonSerializerDefaults.Web)]
[JsonSerializable(typeof(ApiResponse<UploadResponseData>))]
[JsonSerializable(typeof(ApiResponse<CheckResponseData>))]
[JsonSerializable(typeof(ApiResponse<StatusResponseData>))]
[JsonSerializable(typeof(ApiResponse<ChunkedUploadInitResponse>))]
[JsonSerializable(typeof(ChunkedUploadInitRequest))]
[JsonSerializable(typeof(AppConfig))]
internal partial class JsonContext : JsonSerializerContext;
