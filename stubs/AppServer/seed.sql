-- Stand-in application server's data (see Program.cs): loaded into an in-memory database at start.
CREATE TABLE users (user TEXT PRIMARY KEY, password TEXT NOT NULL, name TEXT);
INSERT INTO users VALUES ('admin', 'secreto', 'Administrador');
CREATE TABLE programs (code TEXT PRIMARY KEY, path TEXT NOT NULL);
INSERT INTO programs VALUES ('NM001', 'nomina/NM001.exe'), ('NM002', 'nomina/NM002.exe');
CREATE TABLE employees (id INTEGER PRIMARY KEY, name TEXT NOT NULL, salary DOUBLE);
INSERT INTO employees VALUES (1, 'Ana Ruiz', 2500.5), (2, 'Luis Gómez', 1800);
CREATE TABLE exits (user TEXT, program TEXT, time TEXT);
CREATE TABLE rmt (id INTEGER PRIMARY KEY, company TEXT, vals TEXT);
