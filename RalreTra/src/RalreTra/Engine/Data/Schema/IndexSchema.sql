-- The index database: documents found in each repository, the terms met in them, and where.
CREATE TABLE IF NOT EXISTS Repository (RepositoryId INTEGER PRIMARY KEY, Name TEXT NOT NULL, Path TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS Document (DocumentId INTEGER PRIMARY KEY, RepositoryId INTEGER NOT NULL REFERENCES Repository, Path TEXT NOT NULL, Modified TEXT);
CREATE TABLE IF NOT EXISTS Term (TermId INTEGER PRIMARY KEY, Text TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS Posting (TermId INTEGER NOT NULL REFERENCES Term, DocumentId INTEGER NOT NULL REFERENCES Document, Line INTEGER NOT NULL);
CREATE UNIQUE INDEX IF NOT EXISTS IX_Document_Path ON Document (RepositoryId, Path);
CREATE UNIQUE INDEX IF NOT EXISTS IX_Term_Text ON Term (Text);
CREATE INDEX IF NOT EXISTS IX_Posting_Term ON Posting (TermId, DocumentId);
