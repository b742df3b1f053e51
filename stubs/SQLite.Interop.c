/* Stand-in for the native SQLite.Interop library of System.Data.SQLite, which no package serves
   for every processor here: the *_interop entry points that the site calls, each handing on to
   the system libsqlite3 that it links to; every other sqlite3_* entry point resolves there. */
#include <sqlite3.h>
#include <string.h>

static void last_rows_affected(sqlite3_context *c, int n, sqlite3_value **v) {
	sqlite3_result_int(c, sqlite3_changes(sqlite3_context_db_handle(c)));
}

int sqlite3_open_interop(const char *file, const char *vfs, int flags, int extFuncs, sqlite3 **db) {
	int rc = sqlite3_open_v2(file, db, flags, vfs);
	if (rc == SQLITE_OK)
		sqlite3_create_function(*db, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
	return rc;
}

int sqlite3_close_interop(sqlite3 *db) { return sqlite3_close_v2(db); }
int sqlite3_finalize_interop(sqlite3_stmt *s) { return sqlite3_finalize(s); }
int sqlite3_reset_interop(sqlite3_stmt *s) { return sqlite3_reset(s); }
int sqlite3_changes_interop(sqlite3 *db) { return sqlite3_changes(db); }

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int n, sqlite3_stmt **s, const char **rest, int *nRest) {
	int rc = sqlite3_prepare_v2(db, sql, n, s, rest);
	*nRest = n - (int)(*rest - sql);
	return rc;
}

const char *sqlite3_errmsg_interop(sqlite3 *db, int *len) {
	const char *r = sqlite3_errmsg(db);
	*len = strlen(r);
	return r;
}

#define STRING_INTEROP(name) \
	const char *sqlite3_##name##_interop(sqlite3_stmt *s, int i, int *len) { \
		const char *r = (const char *)sqlite3_##name(s, i); \
		*len = r ? strlen(r) : 0; \
		return r; \
	}
STRING_INTEROP(column_name)
STRING_INTEROP(column_decltype)
STRING_INTEROP(column_text)
STRING_INTEROP(bind_parameter_name)
