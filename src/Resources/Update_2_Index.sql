PRINT N'Index [IX_Translation_Sprache] wird angelegt'
CREATE INDEX [IX_Translation_Sprache] ON [Translation] ([Sprache], [Key], [Property])
GO
