// BLManager.cs imports these two namespaces and uses nothing from them; declaring them lets its
// usings resolve.
namespace ASLogger { }

namespace ASSettings { }
