/*
 * Stand-in for the in-process engine library that MethodWrapper loads (mdsdotnet.dll, and mdsdotnett.dll for
 * the thread-specific model; the calling assembly's .config maps both here). Each exported isc_globals_*
 * function hands its call to the managed method of the same name (without the prefix) in
 * InterSystems.Data.CacheClient.Engine, reached through Mono's embedding API, so that local (this library)
 * and client connections see one database. An engine error comes back as a managed exception and goes on
 * to the connection's exception dispatcher, as the engine's errors do.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void *(*fn)();
static void *klass;

static void *api(const char *name)
{
    void *f = dlsym(RTLD_DEFAULT, name);
    if (!f) { fprintf(stderr, "mdsdotnet: %s not found (not running under Mono?)\n", name); abort(); }
    return f;
}

static void *thunk(const char *name, int argc)
{
    if (!klass) {
        void *domain = ((fn)api("mono_domain_get"))();
        void *assembly = ((fn)api("mono_domain_assembly_open"))(domain, "InterSystems.Data.CacheClient");
        if (!assembly) { /* not loaded yet: open the one beside this library */
            Dl_info info;
            char path[4096];
            dladdr((void *)thunk, &info);
            strncpy(path, info.dli_fname, sizeof path - 64);
            path[sizeof path - 64] = 0;
            char *slash = strrchr(path, '/');
            strcpy(slash ? slash + 1 : path, "InterSystems.Data.CacheClient.dll");
            assembly = ((fn)api("mono_domain_assembly_open"))(domain, path);
        }
        if (assembly)
            klass = ((fn)api("mono_class_from_name"))(((fn)api("mono_assembly_get_image"))(assembly), "InterSystems.Data.CacheClient", "Engine");
        if (!klass) { fprintf(stderr, "mdsdotnet: InterSystems.Data.CacheClient.Engine not found\n"); abort(); }
    }
    void *method = ((fn)api("mono_class_get_method_from_name"))(klass, name, argc);
    if (!method) { fprintf(stderr, "mdsdotnet: Engine.%s not found\n", name); abort(); }
    return ((fn)api("mono_method_get_unmanaged_thunk"))(method);
}

/* Raises the exception a managed call ended with: an engine error through the caller's exception dispatcher
   (which throws the caller's own exception), anything else as it is. */
static void done(void *ex)
{
    static void *dispatcher;
    void *ex2 = 0, *msg = 0;
    int kind = 0, code = 0, len = 0;
    if (!ex) return;
    if (!dispatcher) dispatcher = thunk("Dispatcher", 5);
    void (*d)(int, void *, int, int) = ((void *(*)(void *, int *, int *, int *, void **, void **))dispatcher)(ex, &kind, &code, &len, &msg, &ex2);
    if (d && !ex2) d(kind, msg, len, code);
    ((void (*)(void *))api("mono_raise_exception"))(ex);
}

#define T(name, n) void *ex = 0; static void *t; if (!t) t = thunk(#name, n)

int64_t isc_globals_NodeReference_initDotNetImpl(void) { T(NodeReference_initDotNetImpl, 0); int64_t r = ((int64_t (*)(void **))t)(&ex); done(ex); return r; }
int64_t isc_globals_NodeReference_initNameDotNetImpl(void * name, int32_t nameLen) { T(NodeReference_initNameDotNetImpl, 2); int64_t r = ((int64_t (*)(void *, int32_t, void **))t)(name, nameLen, &ex); done(ex); return r; }
int64_t isc_globals_NodeReference_initSessionDotNetImpl(int64_t sessionImpl) { T(NodeReference_initSessionDotNetImpl, 1); int64_t r = ((int64_t (*)(int64_t, void **))t)(sessionImpl, &ex); done(ex); return r; }
int64_t isc_globals_NodeReference_initSessionNameDotNetImpl(int64_t sessionImpl, void * name, int32_t nameLen) { T(NodeReference_initSessionNameDotNetImpl, 3); int64_t r = ((int64_t (*)(int64_t, void *, int32_t, void **))t)(sessionImpl, name, nameLen, &ex); done(ex); return r; }
void isc_globals_NodeReference_setNameDotNetImpl(int64_t impl, void * name, int32_t nameLen) { T(NodeReference_setNameDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, name, nameLen, &ex); done(ex); }
void isc_globals_NodeReference_setNameNoValidateDotNetImpl(int64_t impl, void * name, int32_t nameLen) { T(NodeReference_setNameNoValidateDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, name, nameLen, &ex); done(ex); }
void isc_globals_NodeReference_closeDotNetImpl(int64_t impl) { T(NodeReference_closeDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_NodeReference_unlockCriticalSectionDotNetImpl(void) { T(NodeReference_unlockCriticalSectionDotNetImpl, 0); ((void (*)(void **))t)(&ex); done(ex); }
int64_t isc_globals_NodeReference_getObjectDotNetImpl(int64_t impl, void * retLen, void * typeCode, void * doubleVal) { T(NodeReference_getObjectDotNetImpl, 4); int64_t r = ((int64_t (*)(int64_t, void *, void *, void *, void **))t)(impl, retLen, typeCode, doubleVal, &ex); done(ex); return r; }
void * isc_globals_NodeReference_getStringDotNetImpl(int64_t impl, void * stringLen) { T(NodeReference_getStringDotNetImpl, 2); void * r = ((void * (*)(int64_t, void *, void **))t)(impl, stringLen, &ex); done(ex); return r; }
void * isc_globals_NodeReference_getBytesDotNetImpl(int64_t impl, void * len) { T(NodeReference_getBytesDotNetImpl, 2); void * r = ((void * (*)(int64_t, void *, void **))t)(impl, len, &ex); done(ex); return r; }
int64_t isc_globals_NodeReference_getListDotNetImpl(int64_t impl) { T(NodeReference_getListDotNetImpl, 1); int64_t r = ((int64_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
int32_t isc_globals_NodeReference_getListReuseDotNetImpl(int64_t impl, int64_t listImpl) { T(NodeReference_getListReuseDotNetImpl, 2); int32_t r = ((int32_t (*)(int64_t, int64_t, void **))t)(impl, listImpl, &ex); done(ex); return r; }
int32_t isc_globals_NodeReference_getIntDotNetImpl(int64_t impl) { T(NodeReference_getIntDotNetImpl, 1); int32_t r = ((int32_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
int64_t isc_globals_NodeReference_getLongDotNetImpl(int64_t impl) { T(NodeReference_getLongDotNetImpl, 1); int64_t r = ((int64_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
double isc_globals_NodeReference_getDoubleDotNetImpl(int64_t impl) { T(NodeReference_getDoubleDotNetImpl, 1); double r = ((double (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
void isc_globals_NodeReference_setStringDotNetImpl(int64_t impl, void * s, int32_t len) { T(NodeReference_setStringDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, s, len, &ex); done(ex); }
void isc_globals_NodeReference_setListDotNetImpl(int64_t impl, int64_t listImpl) { T(NodeReference_setListDotNetImpl, 2); ((void (*)(int64_t, int64_t, void **))t)(impl, listImpl, &ex); done(ex); }
void isc_globals_NodeReference_setIntDotNetImpl(int64_t impl, int32_t i) { T(NodeReference_setIntDotNetImpl, 2); ((void (*)(int64_t, int32_t, void **))t)(impl, i, &ex); done(ex); }
void isc_globals_NodeReference_setLongDotNetImpl(int64_t impl, int64_t l) { T(NodeReference_setLongDotNetImpl, 2); ((void (*)(int64_t, int64_t, void **))t)(impl, l, &ex); done(ex); }
void isc_globals_NodeReference_setDoubleDotNetImpl(int64_t impl, double d) { T(NodeReference_setDoubleDotNetImpl, 2); ((void (*)(int64_t, double, void **))t)(impl, d, &ex); done(ex); }
void isc_globals_NodeReference_setBytesDotNetImpl(int64_t impl, void * b, int32_t len) { T(NodeReference_setBytesDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, b, len, &ex); done(ex); }
int64_t isc_globals_NodeReference_setNextSubNodeBytesDotNetImpl(int64_t impl, void * b, int32_t len) { T(NodeReference_setNextSubNodeBytesDotNetImpl, 3); int64_t r = ((int64_t (*)(int64_t, void *, int32_t, void **))t)(impl, b, len, &ex); done(ex); return r; }
void isc_globals_NodeReference_appendIntSubscriptDotNetImpl(int64_t impl, int32_t i) { T(NodeReference_appendIntSubscriptDotNetImpl, 2); ((void (*)(int64_t, int32_t, void **))t)(impl, i, &ex); done(ex); }
void isc_globals_NodeReference_appendLongSubscriptDotNetImpl(int64_t impl, int64_t l) { T(NodeReference_appendLongSubscriptDotNetImpl, 2); ((void (*)(int64_t, int64_t, void **))t)(impl, l, &ex); done(ex); }
void isc_globals_NodeReference_appendDoubleSubscriptDotNetImpl(int64_t impl, double d) { T(NodeReference_appendDoubleSubscriptDotNetImpl, 2); ((void (*)(int64_t, double, void **))t)(impl, d, &ex); done(ex); }
void isc_globals_NodeReference_appendStringSubscriptDotNetImpl(int64_t impl, void * s, int32_t len) { T(NodeReference_appendStringSubscriptDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, s, len, &ex); done(ex); }
void isc_globals_NodeReference_setIntSubscriptDotNetImpl(int64_t impl, int32_t subscrNum, int32_t val) { T(NodeReference_setIntSubscriptDotNetImpl, 3); ((void (*)(int64_t, int32_t, int32_t, void **))t)(impl, subscrNum, val, &ex); done(ex); }
void isc_globals_NodeReference_setLongSubscriptDotNetImpl(int64_t impl, int32_t subscrNum, int64_t val) { T(NodeReference_setLongSubscriptDotNetImpl, 3); ((void (*)(int64_t, int32_t, int64_t, void **))t)(impl, subscrNum, val, &ex); done(ex); }
void isc_globals_NodeReference_setDoubleSubscriptDotNetImpl(int64_t impl, int32_t subscrNum, double val) { T(NodeReference_setDoubleSubscriptDotNetImpl, 3); ((void (*)(int64_t, int32_t, double, void **))t)(impl, subscrNum, val, &ex); done(ex); }
void isc_globals_NodeReference_setStringSubscriptDotNetImpl(int64_t impl, int32_t subscrNum, void * valRef, int32_t len) { T(NodeReference_setStringSubscriptDotNetImpl, 4); ((void (*)(int64_t, int32_t, void *, int32_t, void **))t)(impl, subscrNum, valRef, len, &ex); done(ex); }
void isc_globals_NodeReference_setSubscriptCountDotNetImpl(int64_t impl, int32_t count) { T(NodeReference_setSubscriptCountDotNetImpl, 2); ((void (*)(int64_t, int32_t, void **))t)(impl, count, &ex); done(ex); }
int32_t isc_globals_NodeReference_getIntSubscriptDotNetImpl(int64_t impl, int32_t subscrNum) { T(NodeReference_getIntSubscriptDotNetImpl, 2); int32_t r = ((int32_t (*)(int64_t, int32_t, void **))t)(impl, subscrNum, &ex); done(ex); return r; }
int64_t isc_globals_NodeReference_getLongSubscriptDotNetImpl(int64_t impl, int32_t subscrNum) { T(NodeReference_getLongSubscriptDotNetImpl, 2); int64_t r = ((int64_t (*)(int64_t, int32_t, void **))t)(impl, subscrNum, &ex); done(ex); return r; }
double isc_globals_NodeReference_getDoubleSubscriptDotNetImpl(int64_t impl, int32_t subscrNum) { T(NodeReference_getDoubleSubscriptDotNetImpl, 2); double r = ((double (*)(int64_t, int32_t, void **))t)(impl, subscrNum, &ex); done(ex); return r; }
void * isc_globals_NodeReference_getStringSubscriptDotNetImpl(int64_t impl, void * stringLen, int32_t subscrNum) { T(NodeReference_getStringSubscriptDotNetImpl, 3); void * r = ((void * (*)(int64_t, void *, int32_t, void **))t)(impl, stringLen, subscrNum, &ex); done(ex); return r; }
int64_t isc_globals_NodeReference_getObjectSubscriptDotNetImpl(int64_t impl, int32_t subscrNum, void * retLen, void * typeCode, void * doubleVal) { T(NodeReference_getObjectSubscriptDotNetImpl, 5); int64_t r = ((int64_t (*)(int64_t, int32_t, void *, void *, void *, void **))t)(impl, subscrNum, retLen, typeCode, doubleVal, &ex); done(ex); return r; }
void isc_globals_NodeReference_killDotNetImpl(int64_t impl) { T(NodeReference_killDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_NodeReference_killNodeDotNetImpl(int64_t impl) { T(NodeReference_killNodeDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
int64_t isc_globals_NodeReference_incrementDotNetImpl(int64_t impl, int32_t number) { T(NodeReference_incrementDotNetImpl, 2); int64_t r = ((int64_t (*)(int64_t, int32_t, void **))t)(impl, number, &ex); done(ex); return r; }
void * isc_globals_NodeReference_nextSubscriptDotNetImpl(int64_t impl, void * stringLen) { T(NodeReference_nextSubscriptDotNetImpl, 2); void * r = ((void * (*)(int64_t, void *, void **))t)(impl, stringLen, &ex); done(ex); return r; }
void * isc_globals_NodeReference_previousSubscriptDotNetImpl(int64_t impl, void * stringLen) { T(NodeReference_previousSubscriptDotNetImpl, 2); void * r = ((void * (*)(int64_t, void *, void **))t)(impl, stringLen, &ex); done(ex); return r; }
void * isc_globals_NodeReference_nextNodeSubscriptsDotNetImpl(int64_t impl, void * stringLen) { T(NodeReference_nextNodeSubscriptsDotNetImpl, 2); void * r = ((void * (*)(int64_t, void *, void **))t)(impl, stringLen, &ex); done(ex); return r; }
void * isc_globals_NodeReference_previousNodeSubscriptsDotNetImpl(int64_t impl, void * stringLen) { T(NodeReference_previousNodeSubscriptsDotNetImpl, 2); void * r = ((void * (*)(int64_t, void *, void **))t)(impl, stringLen, &ex); done(ex); return r; }
int32_t isc_globals_NodeReference_dataDotNetImpl(int64_t impl) { T(NodeReference_dataDotNetImpl, 1); int32_t r = ((int32_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
void isc_globals_NodeReference_acquireLockDotNetImpl(int64_t impl, int32_t options, int32_t timeout) { T(NodeReference_acquireLockDotNetImpl, 3); ((void (*)(int64_t, int32_t, int32_t, void **))t)(impl, options, timeout, &ex); done(ex); }
void isc_globals_NodeReference_releaseLockDotNetImpl(int64_t impl, int32_t options) { T(NodeReference_releaseLockDotNetImpl, 2); ((void (*)(int64_t, int32_t, void **))t)(impl, options, &ex); done(ex); }
void isc_globals_PrivateNodeReference_initDotNetImpl(int64_t impl) { T(PrivateNodeReference_initDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl(int64_t impl, void * namespc, int32_t namespcLength) { T(PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, namespc, namespcLength, &ex); done(ex); }
int64_t isc_globals_Connection_initDotNetImpl(void) { T(Connection_initDotNetImpl, 0); int64_t r = ((int64_t (*)(void **))t)(&ex); done(ex); return r; }
void isc_globals_Connection_connectDotNetImpl(int64_t impl, void * exceptionDispatcher, void * Namespace, int32_t namespaceLen, void * user, int32_t userLen, void * password, int32_t passwordLen) { T(Connection_connectDotNetImpl, 8); ((void (*)(int64_t, void *, void *, int32_t, void *, int32_t, void *, int32_t, void **))t)(impl, exceptionDispatcher, Namespace, namespaceLen, user, userLen, password, passwordLen, &ex); done(ex); }
void isc_globals_Connection_closeDotNetImpl(int64_t impl) { T(Connection_closeDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_Connection_setNamespaceDotNetImpl(int64_t impl, void * ns, int32_t nsLen) { T(Connection_setNamespaceDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, ns, nsLen, &ex); done(ex); }
void isc_globals_Connection_releaseAllLocksDotNetImpl(int64_t impl) { T(Connection_releaseAllLocksDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_Connection_startTransactionDotNetImpl(int64_t impl) { T(Connection_startTransactionDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_Connection_commitDotNetImpl(int64_t impl) { T(Connection_commitDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_Connection_rollbackDotNetImpl(int64_t impl) { T(Connection_rollbackDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_Connection_rollbackLevelsDotNetImpl(int64_t impl, int32_t levelCount) { T(Connection_rollbackLevelsDotNetImpl, 2); ((void (*)(int64_t, int32_t, void **))t)(impl, levelCount, &ex); done(ex); }
int32_t isc_globals_Connection_transactionLevelDotNetImpl(int64_t impl) { T(Connection_transactionLevelDotNetImpl, 1); int32_t r = ((int32_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
int64_t isc_globals_Connection_getCurrentThreadId(void) { T(Connection_getCurrentThreadId, 0); int64_t r = ((int64_t (*)(void **))t)(&ex); done(ex); return r; }
void isc_globals_Connection_setGlobalsHomeDotNetImpl(void * globalsHome) { T(Connection_setGlobalsHomeDotNetImpl, 1); ((void (*)(void *, void **))t)(globalsHome, &ex); done(ex); }
void * isc_globals_Connection_getProductVersionDotNetImpl(int64_t impl, void * stringLen) { T(Connection_getProductVersionDotNetImpl, 2); void * r = ((void * (*)(int64_t, void *, void **))t)(impl, stringLen, &ex); done(ex); return r; }
int64_t isc_globals_Connection_callFunctionDotNetImpl(int64_t impl, int32_t returnOption, void * functionName, int32_t functionNameLength, void * routineName, int32_t routineNameLength, void * argv, int32_t argc, void * argTypes, void * argLengths, void * returnLength, void * returnType, void * returnDouble) { T(Connection_callFunctionDotNetImpl, 13); int64_t r = ((int64_t (*)(int64_t, int32_t, void *, int32_t, void *, int32_t, void *, int32_t, void *, void *, void *, void *, void *, void **))t)(impl, returnOption, functionName, functionNameLength, routineName, routineNameLength, argv, argc, argTypes, argLengths, returnLength, returnType, returnDouble, &ex); done(ex); return r; }
int64_t isc_globals_Connection_callClassMethodDotNetImpl(int64_t impl, int32_t returnOption, void * className, int32_t classNameLength, void * methodName, int32_t methodNameLength, void * argv, int32_t argc, void * argTypes, void * argLengths, void * returnLength, void * returnType, void * returnDouble) { T(Connection_callClassMethodDotNetImpl, 13); int64_t r = ((int64_t (*)(int64_t, int32_t, void *, int32_t, void *, int32_t, void *, int32_t, void *, void *, void *, void *, void *, void **))t)(impl, returnOption, className, classNameLength, methodName, methodNameLength, argv, argc, argTypes, argLengths, returnLength, returnType, returnDouble, &ex); done(ex); return r; }
void isc_globals_Connection_callProcedureDotNetImpl(int64_t impl, void * procedureName, int32_t procedureNameLength, void * routineName, int32_t routineNameLength, void * argv, int32_t argc, void * argTypes, void * argLengths) { T(Connection_callProcedureDotNetImpl, 9); ((void (*)(int64_t, void *, int32_t, void *, int32_t, void *, int32_t, void *, void *, void **))t)(impl, procedureName, procedureNameLength, routineName, routineNameLength, argv, argc, argTypes, argLengths, &ex); done(ex); }
void * isc_globals_Connection_callCOSFunctionDotNetImpl(int64_t impl, void * functionName, int32_t functionNameLength, void * routineName, int32_t routineNameLength, void * argv, int32_t argc, void * returnLength) { T(Connection_callCOSFunctionDotNetImpl, 8); void * r = ((void * (*)(int64_t, void *, int32_t, void *, int32_t, void *, int32_t, void *, void **))t)(impl, functionName, functionNameLength, routineName, routineNameLength, argv, argc, returnLength, &ex); done(ex); return r; }
void isc_globals_Connection_callCOSProcedureDotNetImpl(int64_t impl, void * procedureName, int32_t procedureNameLength, void * routineName, int32_t routineNameLength, void * argv, int32_t argc) { T(Connection_callCOSProcedureDotNetImpl, 7); ((void (*)(int64_t, void *, int32_t, void *, int32_t, void *, int32_t, void **))t)(impl, procedureName, procedureNameLength, routineName, routineNameLength, argv, argc, &ex); done(ex); }
int64_t isc_globals_ValueList_initDotNetImpl(void) { T(ValueList_initDotNetImpl, 0); int64_t r = ((int64_t (*)(void **))t)(&ex); done(ex); return r; }
int64_t isc_globals_ValueList_initBufsizeDotNetImpl(int32_t bufsize) { T(ValueList_initBufsizeDotNetImpl, 1); int64_t r = ((int64_t (*)(int32_t, void **))t)(bufsize, &ex); done(ex); return r; }
int64_t isc_globals_ValueList_initSessionDotNetImpl(int64_t sessionHandle) { T(ValueList_initSessionDotNetImpl, 1); int64_t r = ((int64_t (*)(int64_t, void **))t)(sessionHandle, &ex); done(ex); return r; }
int64_t isc_globals_ValueList_initSessionBufsizeDotNetImpl(int64_t sessionHandle, int32_t bufsize) { T(ValueList_initSessionBufsizeDotNetImpl, 2); int64_t r = ((int64_t (*)(int64_t, int32_t, void **))t)(sessionHandle, bufsize, &ex); done(ex); return r; }
void isc_globals_ValueList_appendStringDotNetImpl(int64_t impl, void * val, int32_t len) { T(ValueList_appendStringDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, val, len, &ex); done(ex); }
void isc_globals_ValueList_appendIntDotNetImpl(int64_t impl, int32_t val) { T(ValueList_appendIntDotNetImpl, 2); ((void (*)(int64_t, int32_t, void **))t)(impl, val, &ex); done(ex); }
void isc_globals_ValueList_appendLongDotNetImpl(int64_t impl, int64_t val) { T(ValueList_appendLongDotNetImpl, 2); ((void (*)(int64_t, int64_t, void **))t)(impl, val, &ex); done(ex); }
void isc_globals_ValueList_appendDoubleDotNetImpl(int64_t impl, double val) { T(ValueList_appendDoubleDotNetImpl, 2); ((void (*)(int64_t, double, void **))t)(impl, val, &ex); done(ex); }
void isc_globals_ValueList_appendDecimalDotNetImpl(int64_t impl, int64_t unscaledValue, int32_t scale) { T(ValueList_appendDecimalDotNetImpl, 3); ((void (*)(int64_t, int64_t, int32_t, void **))t)(impl, unscaledValue, scale, &ex); done(ex); }
void isc_globals_ValueList_appendBytesDotNetImpl(int64_t impl, void * val, int32_t len) { T(ValueList_appendBytesDotNetImpl, 3); ((void (*)(int64_t, void *, int32_t, void **))t)(impl, val, len, &ex); done(ex); }
void isc_globals_ValueList_appendListDotNetImpl(int64_t impl, int64_t listImpl) { T(ValueList_appendListDotNetImpl, 2); ((void (*)(int64_t, int64_t, void **))t)(impl, listImpl, &ex); done(ex); }
void isc_globals_ValueList_appendNullDotNetImpl(int64_t impl) { T(ValueList_appendNullDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void * isc_globals_ValueList_getNextStringDotNetImpl(int64_t impl, void * len, void * isUni) { T(ValueList_getNextStringDotNetImpl, 3); void * r = ((void * (*)(int64_t, void *, void *, void **))t)(impl, len, isUni, &ex); done(ex); return r; }
int32_t isc_globals_ValueList_getNextIntDotNetImpl(int64_t impl) { T(ValueList_getNextIntDotNetImpl, 1); int32_t r = ((int32_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
int64_t isc_globals_ValueList_getNextLongDotNetImpl(int64_t impl) { T(ValueList_getNextLongDotNetImpl, 1); int64_t r = ((int64_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
double isc_globals_ValueList_getNextDoubleDotNetImpl(int64_t impl) { T(ValueList_getNextDoubleDotNetImpl, 1); double r = ((double (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
void * isc_globals_ValueList_getNextDecimalDotNetImpl(int64_t impl, void * lenOrScale, void * unscaledValue) { T(ValueList_getNextDecimalDotNetImpl, 3); void * r = ((void * (*)(int64_t, void *, void *, void **))t)(impl, lenOrScale, unscaledValue, &ex); done(ex); return r; }
void * isc_globals_ValueList_getNextBytesDotNetImpl(int64_t impl, void * len) { T(ValueList_getNextBytesDotNetImpl, 2); void * r = ((void * (*)(int64_t, void *, void **))t)(impl, len, &ex); done(ex); return r; }
int64_t isc_globals_ValueList_getNextListDotNetImpl(int64_t impl) { T(ValueList_getNextListDotNetImpl, 1); int64_t r = ((int64_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
int32_t isc_globals_ValueList_getNextListReuseDotNetImpl(int64_t impl, int64_t reuseListImpl) { T(ValueList_getNextListReuseDotNetImpl, 2); int32_t r = ((int32_t (*)(int64_t, int64_t, void **))t)(impl, reuseListImpl, &ex); done(ex); return r; }
int64_t isc_globals_ValueList_getNextObjectDotNetImpl(int64_t impl, int32_t returnBytes, void * retLen, void * typeCode, void * doubleVal) { T(ValueList_getNextObjectDotNetImpl, 5); int64_t r = ((int64_t (*)(int64_t, int32_t, void *, void *, void *, void **))t)(impl, returnBytes, retLen, typeCode, doubleVal, &ex); done(ex); return r; }
void isc_globals_ValueList_skipNextDotNetImpl(int64_t impl, int32_t count) { T(ValueList_skipNextDotNetImpl, 2); ((void (*)(int64_t, int32_t, void **))t)(impl, count, &ex); done(ex); }
void isc_globals_ValueList_resetToFirstDotNetImpl(int64_t impl) { T(ValueList_resetToFirstDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
int32_t isc_globals_ValueList_lengthDotNetImpl(int64_t impl) { T(ValueList_lengthDotNetImpl, 1); int32_t r = ((int32_t (*)(int64_t, void **))t)(impl, &ex); done(ex); return r; }
void isc_globals_ValueList_clearDotNetImpl(int64_t impl) { T(ValueList_clearDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
void isc_globals_ValueList_closeDotNetImpl(int64_t impl) { T(ValueList_closeDotNetImpl, 1); ((void (*)(int64_t, void **))t)(impl, &ex); done(ex); }
