/*
 * Defines the generic create, read, update, delete and list contract, along with the paging input
 * it lists with and a holder for a method target name.
 */
using System.Collections.Generic;

namespace PrileTor.ICRUDS.Standard {
    public interface ICRUDL<T> where T : class {
        T Create(T contentObject);
        T Read(object id);
        T Update(T contentObject);
        T Delete(T contentObject);
        List<T> List(SearchInput queryObject);
    }

    public class SearchInput {
        public int? size { get; set; }
        public int? page { get; set; }
        public int? total { get; set; }
    }

    public class MethodInput {
        public string Target { get; set; }
    }
}
