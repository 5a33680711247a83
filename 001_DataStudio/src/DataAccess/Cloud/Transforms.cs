using Newtonsoft.Json;
using System.Collections.Generic;

namespace DataStudio.DataAccess.Cloud
{
    public class Transforms
    {
        private ConnectionDao _connection;

        public Transforms(ConnectionDao connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Fetches every transform in one call. If the request fails or the body is JSON null, the
        /// result is null rather than an empty list.
        /// </summary>
        public List<TransformDao> GetTransformList()
        {
            var path = $"transform/";

            var response = _connection.Get(path);
            if (!response.Success)
            {
                return null;
            }
            return JsonConvert.DeserializeObject<List<TransformDao>>(response.ResponseContent);
        }
    }
}
